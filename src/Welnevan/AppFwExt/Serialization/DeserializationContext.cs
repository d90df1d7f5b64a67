using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Welnevan.DebugUtils;
using Welnevan.Serialization.Attributes;
using ICSharpCode.SharpZipLib.Zip;

namespace Welnevan.AppFwExt.Serialization
{
	/// <summary>
	/// Identifies one field slot on one specific object instance, so a pending reference or weak
	/// collection can be written back after all objects exist.
	/// </summary>
	public class ConcreteField: IEquatable<ConcreteField>
	{
		public object Owner { get; private set; }
		public FieldInfo Field { get; private set; }

		public string Name
		{
			get
			{
				return Field.Name;
			}
		}

		internal ConcreteField(object owner, FieldInfo field)
		{
			Owner = owner;
			Field = field;
		}

		/// <summary>
		/// The owner is hashed by reference, as Equals compares it: it may still be half built.
		/// </summary>
		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Owner) ^ Field.GetHashCode();
		}

		/// <summary>
		/// Compares by reference, not value equality, so two distinct owners that compare equal
		/// still get separate entries.
		/// </summary>
		public bool Equals(ConcreteField other)
		{
			return object.ReferenceEquals(Owner, other.Owner) && object.ReferenceEquals(Field, other.Field);
		}

		public void SetValue(object value)
		{
			Field.SetValue(Owner, value);
		}
	}

	/// <summary>
	/// A field of a deserialized object that had no value in the document; NodeType records how the
	/// field was meant to be serialized.
	/// </summary>
	public class MissingFieldInfo: ConcreteField
	{
		public NodeType NodeType { get; private set; }
		public bool SkippedByAttribute
		{
			get
			{
				return NodeType == NodeType.Skip;
			}
		}

		public MissingFieldInfo(object owner, FieldInfo field, NodeType nodeType): base(owner, field)
		{
			NodeType = nodeType;
		}
	}

	public class DeserializationContext
	{
		// Data attached to the context visible for serializers
		public ObjectDictionary Data { get {return _data;} }

		private SerializationProfile _profile;

		public SerializationDebugger Debugger { get { return _debugger; } }
		public XmlDocument Document { get { return _document; } }
		public SerializationProfile Profile { get { return _profile; } }

		/// <summary>
		/// Reference fields are filled only after the whole graph is read, because the target
		/// object may be deserialized later than the field that points to it.
		/// </summary>
		private Dictionary<ConcreteField, Guid> _fields2IDs = new Dictionary<ConcreteField, Guid>();
		private Dictionary<Guid, object> _IDs2Objects = new Dictionary<Guid, object>();
		private Dictionary<ConcreteField, WeakCollectionDefinition> _weakCollections = new Dictionary<ConcreteField, WeakCollectionDefinition>();
		private List<object> _allObjects = new List<object>();

		private SerializationDebugger _debugger = new SerializationDebugger(true);
		private ObjectDictionary _data = new ObjectDictionary();
		private XmlDocument _document;

		public MissingObjectHandlerDelegate HandleMissingObject;

		// Objects that are missing fields, but where the
		// Fields haven't been assigned yet. The context stores the
		// Missing fields until they are restored
		private Dictionary<object, MissingFieldInfo[]> _missingFields = new Dictionary<object, MissingFieldInfo[]>(new ReferenceEqualityComparer<object>());

		// This is a user-data field that is never touched by the serialization system,
		// Use it in an AfterFullDeserialization-Method inside a serialized class, to
		// attach something "technical" to the deserialization, that should be
		// Available everywhere, where you have access to the context
		public object CurrentViewContext {get; set;}

		ZipFile _zip;
		/// <summary>
		/// FileShare.ReadWrite lets a file that another process still has open be read.
		/// </summary>
		public DeserializationContext(string pPath, string pPassword): this(new FileStream(pPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), pPassword)
		{
		}

		public DeserializationContext(Stream pInputStream, string pPassword)
		{
			_document = new XmlDocument();
			// The document must be loaded before Prepare, which reads its Components and
			// RootObject nodes. A file that fails to load is closed.
			try
			{
				LoadDocumentAndAttachments(pInputStream, pPassword);
			}
			catch
			{
				pInputStream.Dispose();
				throw;
			}
			Prepare(false);
		}

		public DeserializationContext(XmlDocument pDocument): this(pDocument, false)
		{
		}

		/// <summary>
		/// Custom usage skips the Components and RootObject lookup and uses an empty profile, so
		/// any XML document can be used.
		/// </summary>
		public static DeserializationContext CreateForCustomUsage(XmlDocument pDocument)
		{
			return new DeserializationContext(pDocument, true);
		}

		internal void SetMissingFields(object owner, MissingFieldInfo[] missingFields)
		{
			CheckMissingFieldOwner(owner);
			_missingFields[owner] = missingFields;
		}

		public MissingFieldInfo[] GetMissingFields(object owner)
		{
			CheckMissingFieldOwner(owner);
			MissingFieldInfo[] res;
			if (!_missingFields.TryGetValue(owner, out res))
				res = new MissingFieldInfo[] {};
			return res;
		}

		/// <summary>
		/// Value types are rejected because a boxed copy would never be found again by the
		/// reference-equality dictionary.
		/// </summary>
		static void CheckMissingFieldOwner(object owner)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");

			if (owner.GetType().IsValueType)
				throw new ArgumentException("owner can't be value type!");
		}

		protected DeserializationContext(XmlDocument pDocument, bool pCustomUsage)
		{
			_document = pDocument;
			Prepare(pCustomUsage);
		}

		void Prepare(bool pCustomUsage)
		{
			if (!pCustomUsage)
			{
				XmlElement rootElement;

				// Deserialize Components Block to SerializationProfile
				rootElement = (XmlElement)_document.DocumentElement.SelectSingleNode("Components");
				Assert.NotNull(rootElement);
				
				// Find Root object node
				XmlElement rootObjectElement;
				rootObjectElement = (XmlElement)_document.DocumentElement.SelectSingleNode("RootObject");
				Assert.NotNull(rootObjectElement);

				_profile = CreateSerializationProfile(rootElement, rootObjectElement);
			}
			else
				_profile = new SerializationProfile();
			
		}

		protected virtual SerializationProfile CreateSerializationProfile(XmlElement componentsElement, XmlElement rootObjectElement)
		{
			return new SerializationProfile(componentsElement, rootObjectElement);
		}

		public void StoreReference(FieldInfo pField, object pOwner, Guid pId)
		{
			_fields2IDs[new ConcreteField(pOwner, pField)] = pId;
		}

		/// <summary>
		/// A later store with the same id replaces the earlier one in the id map, but both objects
		/// stay in _allObjects and both get callbacks.
		/// </summary>
		public void StoreObject(object pObject, Guid pId)
		{
			_IDs2Objects[pId] = pObject;
			_allObjects.Add(pObject);
		}

		public object GetObject(Guid id)
		{
			bool dummy;
			return GetObject(id, null, out dummy);
		}

		/// <summary>
		/// An object already read under the id, without asking how a missing one is handled.
		/// </summary>
		internal bool TryGetObject(Guid id, out object obj)
		{
			return _IDs2Objects.TryGetValue(id, out obj);
		}

		/// <summary>
		/// found is false only when a missing id was ignored; the result is then null and that null
		/// is written to the field.
		/// </summary>
		internal object GetObject(Guid id, FieldInfo field, out bool found)
		{
			found = true;
			object res;
			if (_IDs2Objects.TryGetValue(id, out res) == false)
			{
				// No object with the requested id was deserialized.
				if (field != null && IgnoreMissingReference(id, field))
				{
					// Ignore only in case field != null i.e internal local invocation
					found = false;
				}
				else
					throw new MissingObjectException(id, field);
			}
			return res;
		}

		/// <summary>
		/// A handler answer of Ignore or ThrowException decides; any other answer falls through to
		/// the field's attribute.
		/// </summary>
		bool IgnoreMissingReference(Guid id, FieldInfo field)
		{
			if (HandleMissingObject != null)
			{
				var acceptedTermsAndConditions = false;
				var answer = HandleMissingObject(id, field, this, ref acceptedTermsAndConditions);

				if (!acceptedTermsAndConditions)
				{
					// Any nasty MissingObjectHandlerDelegate has to accept the terms and conditions
					// To ensure it has understood the concept of the method!
					throw new Exception("MissingReferenceHandler: Please accept my terms and conditions!");
				}

				if (answer == MissingObjectHandlingMode.Ignore)
				{
					return true;
				}
				if (answer == MissingObjectHandlingMode.ThrowException)
				{
					return false;
				}
			}

			// Without a handler, or with an undecided answer, the field's attribute decides.
			return FieldSerializationInfoAttribute.IgnoreMissingObject(field);
		}

		protected internal void StoreObject(object pObject)
		{
			_allObjects.Add(pObject);
		}

		public T Deserialize<T>()
		{
			XmlElement rootElem;

			rootElem = (XmlElement)_document.DocumentElement.SelectSingleNode("RootObject");

			string typeString = SpecialNames.GetTypeAttribute(rootElem).Value;

			// Find type from typename
			Type t = Profile.FindType(typeString);

			XmlSerializer ser = _profile.GetSerializer(t);
			
			// Orphans are read before the root so their ids are already stored when references are
			// restored.
			CollectOrphanObjects();

			var deserRes = ser.Deserialize(rootElem, this, t);
			// Runs after the root is read, when every id has its object; references from the
			// orphans are restored here too.
			RestoreReferences();
			
			// Call any AfterFullDeserialization method
			MakeAfterDeserializationCalls();
			return (T)deserRes;
		}

		void CollectOrphanObjects()
		{
			var orphanContainerElement = (XmlElement)_document.DocumentElement.SelectSingleNode("OrphanContainer");
			if (orphanContainerElement != null)
			{
				foreach (XmlElement orphanNode in orphanContainerElement.ChildNodes)
				{
					XmlAttribute typeAtt = SpecialNames.GetTypeAttribute(orphanNode);
					Type t = Profile.FindType(typeAtt.Value);
					XmlSerializer ser = Profile.GetSerializer(t);

					object obj = ser.Deserialize(orphanNode, this, t);

					XmlAttribute idAtt = SpecialNames.GetIdAttribute(orphanNode);
					// Throws if the id attribute is not a valid Guid.
					Guid guid = new Guid(idAtt.Value);
					StoreObject(obj, guid);
				}
			}
		}

		void RestoreReferences()
		{
			// First restore references
			bool found;
			object preferredObject;
			foreach (var kvp in _fields2IDs)
			{
				preferredObject = GetObject(kvp.Value, kvp.Key.Field, out found);
				kvp.Key.SetValue(preferredObject);
			}
			// Then weak collections, because they can be referring referenced objects
			object weakCollection;
			// Built after plain references so a weak collection can resolve objects whose own
			// fields are already set.
			foreach (var kvp in _weakCollections)
			{
				weakCollection = kvp.Value.CreateCollection(this, kvp.Key.Field);
				kvp.Key.SetValue(weakCollection);
			}
		}

		/// <summary>
		/// Called last so every reference and weak collection is in place when callbacks run.
		/// </summary>
		void MakeAfterDeserializationCalls()
		{
			// Order all serialized objects by the given priority
			var objects = _allObjects.ToArray();
			// Negated so the ascending sort runs higher priorities first. Array.Sort is not
			// stable, so equal priorities have no guaranteed order.
			var prios = objects.Select(o => -DeserializationCallbackPriorityAttribute.GetPriority(o)).ToArray();
			Array.Sort(prios, objects);

			foreach (var obj in objects)
			{
				var de = obj as IDeserializationExtender;
				if (de != null)
					de.AfterFullDeserialization(this);
			}
		}

		internal void StoreWeakCollection(object pOwner, FieldInfo pField, WeakCollectionDefinition pWeakDef)
		{
			_weakCollections[new ConcreteField(pOwner, pField)] = pWeakDef; 
		}

		void LoadDocumentAndAttachments(Stream pInputStream, string pPassword)
		{
			LoadDocument(pInputStream, pPassword);
		}

		void LoadDocument(Stream pInputStream, string pPassword)
		{
			// The zip stays open after loading because attachments are read from it later.
			_zip = new ZipFile(pInputStream);
			if (!string.IsNullOrEmpty(pPassword))
				_zip.Password = pPassword;

			// The password has to be set before any entry stream is opened.
			ZipEntry entry = _zip.GetEntry(SpecialNames.DataFileNameInZip);

			Stream s = _zip.GetInputStream(entry);
			// A null resolver stops the document from fetching external entities or DTDs.
			_document.XmlResolver = null;
			_document.Load(s);
			s.Dispose();
		}

		protected internal Stream GetAttachmentStream(Guid pAttachmentId)
		{
			// Attachment entries are named by the Guid string form, matching what SaveAttachments
			// writes.
			ZipEntry entry = _zip.GetEntry(pAttachmentId.ToString());
			return _zip.GetInputStream(entry);
		}
	}
}
