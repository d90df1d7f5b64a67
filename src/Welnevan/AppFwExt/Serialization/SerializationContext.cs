using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Welnevan.DebugUtils;
using Welnevan.Serialization.Attributes;
using Welnevan.AppFwExt.Serialization.Serializers;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Welnevan.AppFwExt.Serialization
{
	public class SerializationContext
	{
		// Data attached to the context visible for serializers
		public ObjectDictionary Data { get {return _data;} }

		public SerializationDebugger Debugger { get { return _debugger; } }
		public XmlDocument Document { get { return _document; } }
		public SerializationProfile Profile { get { return _profile; } }

		private XmlDocument _document;
		private SerializationProfile _profile;

		private XmlNode _rootObjectNode;
		private XmlElement _serializationRootNode;

		public SerializationContext(): this(null)
		{
		}

		public static SerializationContext CreateForCustomUsage(XmlDocument pDocument)
		{
			return new SerializationContext(pDocument);
		}


		protected virtual SerializationProfile CreateProfile()
		{
			return new SerializationProfile();
		}

		// Assigns an object to its node holder. An object can be assigned only once!
		private Dictionary<object, RefXmlElementHolder> _objects2Nodes = new Dictionary<object, RefXmlElementHolder>(new ReferenceEqualityComparer<object>());

		private SerializationDebugger _debugger = new SerializationDebugger(false);

		private HashSet<object> _skippedObjects = new HashSet<object>(new ReferenceEqualityComparer<object>());

		// Data attached to the context visible for serializers
		private ObjectDictionary _data = new ObjectDictionary();

		private List<object> _orphanObjects = new List<object>();
		private HashSet<object> _attachments = new HashSet<object>();

		// Types that are known by SerializationProfile
		// Types from this set will be included to the Serialization profile
		private HashSet<Type> _allKnownSerializableTypes = new HashSet<Type>();
		// Type that are already serialized in this context.
		// This set is a subset of _allKnownSerializableTypes
		private HashSet<Type> _serializedTypes = new HashSet<Type>();


		/// <summary>
		/// The profile is created before the document because CreateProfile may extend the document
		/// root.
		/// </summary>
		protected SerializationContext(XmlDocument pDocument)
		{
			// Initialize the profile first, because it can extend the document root.
			_profile = CreateProfile();

			_allKnownSerializableTypes = new HashSet<Type>(SerializationProfile.GetAllSerializableTypes());

			// Paranoia 
			if (pDocument == null)
				_document = new XmlDocument();
			else
				_document = pDocument;

			// Add instance-specific  nodes

			// Create serialization document root
			if (pDocument == null)
			{
				_serializationRootNode = _document.CreateElement("Serialization");
				_serializationRootNode.SetAttribute("xmlns:" + SpecialNames.Prefix, SpecialNames.NamespaceUri);
				_document.AppendChild(_serializationRootNode);
			}
		}
		/// <summary>
		/// Lists only assemblies of types actually written, and puts Components before RootObject
		/// where the reader expects it.
		/// </summary>
		void AddComponentInfos()
		{
			XmlElement componentsElement = _document.CreateElement("Components");
			HashSet<System.Reflection.Assembly> deserAssemblies = new HashSet<System.Reflection.Assembly>();
			foreach (var type in _serializedTypes)
				deserAssemblies.Add(type.Assembly);

			// Add only those, that will be needed by the deserializer!
			foreach (var cmd in ComponentSerializationMedatada.All)
			{
				if (deserAssemblies.Contains(cmd.Assembly))
				{
					componentsElement.AppendChild(cmd.CreateXmlNodeForSerializationFile(_document));
				}
			}

			_serializationRootNode.InsertBefore(componentsElement, _rootObjectNode);
		}

		/// <summary>
		/// Returns null for an object that has no node yet. The setter replaces an existing entry,
		/// but an orphan holder is added to the orphan list each time.
		/// </summary>
		public RefXmlElementHolder this[object obj]
		{
			get
			{
				RefXmlElementHolder result;
				if (_objects2Nodes.TryGetValue(obj, out result))
					return result;
				else
					return null;
			}
			set
			{
				if (obj == null)
				{
					throw new ArgumentNullException("Ez így nem lesz jó...");
				}

				_objects2Nodes[obj] = value;
				if (value is OrphanXmlElementHolder)
					_orphanObjects.Add(obj);
			}
		}

		public void Skip(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "SerializationContext.Skip(obj): obj can't be null!");

			// Can't skip value objects
			Type objType = obj.GetType();
			// Boxed value types and strings have no stable identity, so a reference-keyed skip set
			// cannot track them.
			if (objType.IsValueType || objType == typeof(String))
				throw new Exception("Can not programatically skip value type objects or strings!");

			_skippedObjects.Add(obj);
		}

		public bool IsSkipped(object obj)
		{
			if (obj == null)
				return false;

			Type objType = obj.GetType();
			return !objType.IsValueType && objType != typeof(String) && _skippedObjects.Contains(obj);
		}

		void SerializeOrphans()
		{
			if (_orphanObjects.Count > 0)
			{
				XmlElement orphanContainerElement = Document.CreateElement("OrphanContainer");
				// Indexed, because an orphan may name further orphans while it is written.
				for (int i = 0; i < _orphanObjects.Count; i++)
				{
					var orphan = _orphanObjects[i];
					OrphanXmlElementHolder holder = (OrphanXmlElementHolder)(_objects2Nodes[orphan]);
					Type orphanType = orphan.GetType();
					XmlSerializer ser = Profile.GetSerializer(orphanType);
					IXmlNodeHolder h;
					
					// We relay on the side effect that this has to call SetNode somewhere ...
					h = ser.Serialize(orphan, this, orphanType.Name);

					// We want to enable other serializers that serialize the items from the OrphanContainer to encode their type as a reference,
					// so we make the orphan elements know their type by adding the full type string in the typeAttribute
					XmlSerializer.AddTypeInfo(this, orphanType, holder.Node);

					Assert.True(holder == h);
					orphanContainerElement.AppendChild(holder.Node);
				}
				_serializationRootNode.AppendChild(orphanContainerElement);
			}
		}

		public XmlNode Serialize(object pRootObject)
		{
			CallSerializationExtenders(pRootObject, true);

			XmlSerializer ser = Profile.GetSerializer(pRootObject.GetType());
			// More than one child means a RootObject beyond the initial content is already
			// present.
			if (_serializationRootNode.ChildNodes.Count > 1)
				throw new Exception("A rootObject is already serialized!");

			// Call it RootObject to force it, because FQTNs make it hardly predictable to find the wanted node..
			_rootObjectNode = ser.Serialize(pRootObject, this, "RootObject").Node;

			// We want to simplify detection of the root object node.
			XmlSerializer.AddTypeInfo(this, pRootObject.GetType(), _rootObjectNode);
			_serializationRootNode.AppendChild(_rootObjectNode);

			SerializeOrphans();

			// Any holder still a stub was referenced but never written, so the file would hold a
			// dangling id.
			CheckRefHolders();
			
			CallSerializationExtenders(pRootObject, false);

			// Runs last because _serializedTypes is only complete after root, orphans and
			// extenders have run.
			AddComponentInfos();

			return _rootObjectNode;
		}

		void CheckRefHolders()
		{
			foreach (var holder in _objects2Nodes.Values)
			{
				if (holder.IsStub)
					throw new ReferencedObjectNotSerializedException(holder);
			}
		}

		/// <summary>
		/// Each extender runs once. If one reports that it changed the graph, the graph is
		/// collected again so newly reachable extenders are also called.
		/// </summary>
		private void CallSerializationExtenders(object root, bool before)
		{
			// Gets called once for each object of the serialized object graph if it implements
			// ISerializationExtender executing the corresponding methods
			
			HashSet<ISerializationExtender> handledExtenders = new HashSet<ISerializationExtender>(new ReferenceEqualityComparer<object>());
			bool finishedCycle = false;
			
			while (!finishedCycle)
			{
				// Get all mathcing suedo-serialization-extenders
				// i.e. also ISerializableContainers that contain some suitable extender to be called
				ISerializationExtender[] actualExtenders = CollectSerializationExtenders(root);
				finishedCycle = true;
				for (int i = 0; i < actualExtenders.Length; ++i)
				{
					ISerializationExtender actualExtender = actualExtenders[i];
					if (!handledExtenders.Contains(actualExtender))
					{
						bool extendGraph = (before ? actualExtender.BeforeSerialization(this) : actualExtender.AfterSerialization(this));
						handledExtenders.Add(actualExtender);
						if (extendGraph)
						{
							finishedCycle = false;
							break;
						}
					}
				}
			}
		}

		private ISerializationExtender[] CollectSerializationExtenders(object root)
		{
			// Get a list of all extenders
			List<Tuple<object, NodeType>> objects = new List<Tuple<object, NodeType>>();
			HashSet<object> visited = new HashSet<object>(new ReferenceEqualityComparer<object>());
			
			objects.Add(new Tuple<object, NodeType>(root, NodeType.Child));
			while (objects.Count > 0)
			{
				Tuple<object, NodeType> topObjectAndNodeType = objects[objects.Count - 1];
				objects.RemoveAt(objects.Count - 1);

				object topObject = topObjectAndNodeType.Item1;
				NodeType topNodeType = topObjectAndNodeType.Item2;
				Type topType = topObject.GetType();
				
				if (!topType.IsPrimitive && !topType.IsEnum && topType != typeof(string))
				{
					// Not pricimity type
					if (!topType.IsValueType)
					// Only visit non-value types, because value-types can't occur twice in the serialization graph, they are inlined always!
						visited.Add(topObject);

					XmlSerializer ser = Profile.GetSerializer(topType);
					var objsToSerialize = ser.GetAvailableObjects(topObject, topNodeType, this)
											.Where(t =>
											// Assure that only these types of nodes are passed into here, that have a related object in field Item1
											t.Item1 != null
											// Only pass child nodes to the visited objects, because otherwise we can end up in an infinite loop
											&& !FieldSerializationInfoAttribute.IsChildlessNodetype(t.Item2)
											&& (t.Item1.GetType().IsValueType || !visited.Contains(t.Item1)));

					foreach (var o in objsToSerialize)
						objects.Add(o);
				}
			}

			// Due to the fact, that the code is running possibly multiple times over the same object
			// linq procuced an exception when tries to iterate it twice. So, fover code safety we make
			// an exact temporary copy of the enumerator into an array first
			ISerializationExtender[] actualExtenders =
				visited.Where(obj => obj is ISerializationExtender).Cast<ISerializationExtender>().ToArray();

			// Order them by priority
			var prios = actualExtenders.Select(obj => -SerializationCallbackPriorityAttribute.GetPriority(obj)).ToArray();
			// Negated so higher priority comes first; the sort is not stable for equal priorities.
			Array.Sort(prios, actualExtenders);

			return actualExtenders;
		}

		public void Save(string pPath, string pPassword)
		{
			using (var stream = new FileStream(pPath, FileMode.Create))
			{
				Save(stream, pPassword);
			}
		}

		public void NotifyIsAttachment(object pObject)
		{
			if (!_attachments.Contains(pObject))
				_attachments.Add(pObject);
		}

		public void Save(Stream pOutputSream, string pPassword)
		{
			ZipOutputStream zipStream = new ZipOutputStream(pOutputSream);
			if (!string.IsNullOrEmpty(pPassword))
				zipStream.Password = pPassword;

			ZipEntry entry = new ZipEntry(SpecialNames.DataFileNameInZip);
			entry.DateTime = System.DateTime.Now;

			zipStream.PutNextEntry(entry);
			using (MemoryStream buff = new MemoryStream())
			{
				_document.Save(buff);
				buff.Position = 0;
				// 4K copy buffer
				StreamUtils.Copy(buff, zipStream, new byte[4096]);
				zipStream.CloseEntry();
			}
			
			SaveAttachments(zipStream);

			// Closing finishes the zip without closing the caller's stream.
			zipStream.IsStreamOwner = false;
			zipStream.Close();
		}

		void SaveAttachments(ZipOutputStream zipStream)
		{
			foreach (object att in _attachments)
			{
				// Throws KeyNotFoundException if an attachment object never got a node, since the
				// entry name is its node id.
				string name = _objects2Nodes[att].Id.ToString();
				ZipEntry entry = new ZipEntry(name);
				entry.DateTime = System.DateTime.Now;
				zipStream.PutNextEntry(entry);
				AttachmentSerializer ser = (AttachmentSerializer)Profile.GetSerializer(att.GetType());
				ser.SaveAttachment(zipStream, att);
				zipStream.CloseEntry();
			}
		}

		public string GetDocumentText()
		{
			StringWriter sw = new StringWriter();
			using (XmlTextWriter tw = new XmlTextWriter(sw))
			{
				tw.Formatting = System.Xml.Formatting.Indented;
				Document.WriteTo(tw);
			}

			return sw.GetStringBuilder().ToString();
		}

		internal void RememberType(Type type)
		{
			// Returns early once a type is recorded, without walking its base types again.
			if (_serializedTypes.Contains(type))
				return;

			// Base types are recorded too, so their assemblies are listed in Components.
			while (type != null)
			{
				// If the type is serializable, remember it for calculating needed serializers
				if (_allKnownSerializableTypes.Contains(type))
					_serializedTypes.Add(type);

				type = type.BaseType;
			}
		}
	}
}
