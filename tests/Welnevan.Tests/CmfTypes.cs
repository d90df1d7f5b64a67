/*
 * Types that the library tests register and load. Managed types with ids read, write and clone
 * their own fields, and some link to one another or to themselves to exercise graph handling.
 * Where they override Deserialize, Serialize or CopyDataIntoClone, they call the base, which
 * handles the id, before their own fields. A hand-written static proxy routes Item.Name through
 * the library's get and set chains, and a set-chain step shows that a chain may change the value.
 * Definitions and a manager build products from parameter objects, which serve as cache keys.
 */
using System.ComponentModel;
using System.Xml.Linq;
using Castle.DynamicProxy;
using Welnevan.AppFwExt;
using Welnevan.ContentModelingFramework;
using Welnevan.ContentModelingFramework.Implementation;

namespace Welnevan.Tests
{
    /// <summary>
    /// A managed XML type as a library's caller defines one.
    /// </summary>
    [Managed]
    public class Item : ManagedObjectWithId
    {
        /// <summary>
        /// Properties are virtual so that the library's proxies can override and intercept them.
        /// </summary>
        public virtual string Name { get; set; }
        public virtual ManagedParameterCollection Parameters { get; set; }

        /// <summary>
        /// An item may lack a Parameters element; Parameters then stays null and Serialize writes
        /// no such element.
        /// </summary>
        protected override void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {
            base.Deserialize(xml, ctx, args);
            Name = xml.GetAttribute("name");
            var parameters = xml.Element("Parameters");
            if (parameters != null)
                Parameters = (ManagedParameterCollection)ctx.Deserialize(ctx.Library.GetManager<ManagedParameterCollection>(), parameters, "Parameter");
        }

        protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            var xml = base.Serialize(ctx, name, args);
            if (Name != null)
                xml.Add(new XAttribute("name", Name));
            if (Parameters != null)
                xml.Add(((IXmlObject)Parameters).Serialize(ctx, "Parameters", "Parameter"));
            return xml;
        }

        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            base.CopyDataIntoClone(clone, ctx);
            var item = (Item)clone;
            item.Name = Name;
            // Going through ctx.Duplicate lets the context hand out one copy per original across
            // the whole duplication.
            item.Parameters = ctx.Duplicate(Parameters);
        }
    }

    /// <summary>
    /// A static proxy of Item that routes Name through the library's get and set chains.
    /// </summary>
    public class ItemStaticProxy : Item, IStaticProxy
    {
        private object _target;
        private IManagedObjectInterceptor _interceptor;
        /// <summary>
        /// Both chains are built in Init; reading or writing Name before Init has been called has
        /// no chain to use.
        /// </summary>
        private GetInvocation _getName;
        private SetInvocation _setName;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Init(object target, IManagedObjectInterceptor interceptor)
        {
            _target = target;
            _interceptor = interceptor;
            ManagedPropertyInvocation.CreateGetSet(target, this, interceptor, "Name", out _getName, out _setName);
        }

        public override string Name
        {
            // Gets and sets go through the chains, so a processor inserted into the manager's set
            // chain later also applies to this proxy.
            get { return _getName.DoGet<string>(); }
            set { _setName.DoSet(value); }
        }

        public void InvokePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public object DynProxyGetTarget()
        {
            return _target;
        }

        public IInterceptor[] GetInterceptors()
        {
            // Builds a new array on each call holding only the interceptor given to Init.
            return new IInterceptor[] { _interceptor };
        }
    }

    /// <summary>
    /// A managed object that links to others, for duplication of graphs.
    /// </summary>
    [Managed]
    public class Node : ManagedObjectWithId
    {
        public virtual Node Next { get; set; }
        public virtual Node Shared { get; set; }

        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            // Registering the clone before copying the links means that a cycle leading back here
            // finds this clone instead of recursing without end.
            ctx.StoreClone(this, clone);
            base.CopyDataIntoClone(clone, ctx);
            var node = (Node)clone;
            node.Next = ctx.Duplicate(Next);
            node.Shared = ctx.Duplicate(Shared);
        }
    }

    /// <summary>
    /// A child object with an id; Initialize counts the calls that a load makes.
    /// </summary>
    [Managed]
    public class Ingredient : ManagedObjectWithId
    {
        public virtual int Initializations { get; set; }

        /// <summary>
        /// Counts calls; the library test expects exactly one per loaded ingredient.
        /// </summary>
        protected override void Initialize(IObjectManager mgr, params object[] args)
        {
            Initializations++;
        }
    }

    /// <summary>
    /// Overrides the inherited [Id] property and holds ingredients with ids of their own.
    /// </summary>
    [Managed]
    public class Pantry : ManagedObjectWithId
    {
        /// <summary>
        /// The id is kept in this field rather than in the base; the tests check that the library
        /// still files the pantry under it.
        /// </summary>
        private string _id;

        public override string Id { get { return _id; } set { _id = value; } }
        public virtual ManagedCollection<Ingredient> Ingredients { get; set; }

        protected override void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {
            base.Deserialize(xml, ctx, args);
            // A pantry element is expected to contain an Ingredients element whose children are
            // named Ingredient.
            Ingredients = (ManagedCollection<Ingredient>)ctx.Deserialize(ctx.Library.GetManager<ManagedCollection<Ingredient>>(), xml.Element("Ingredients"), "Ingredient");
        }

        protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            var xml = base.Serialize(ctx, name, args);
            xml.Add(((IXmlObject)Ingredients).Serialize(ctx, "Ingredients", "Ingredient"));
            return xml;
        }

        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            base.CopyDataIntoClone(clone, ctx);
            ((Pantry)clone).Ingredients = ctx.Duplicate(Ingredients);
        }
    }

    /// <summary>
    /// Links to its own type and, through Teacher, back to itself.
    /// </summary>
    [Managed]
    public class Course : ManagedObjectWithId
    {
        /// <summary>
        /// The library test expects a new Course to get a Teacher, but no Next, and that Teacher no
        /// Course.
        /// </summary>
        public virtual Course Next { get; set; }
        public virtual Teacher Teacher { get; set; }
    }

    [Managed]
    public class Teacher : ManagedObjectWithId
    {
        public virtual Course Course { get; set; }
    }

    /// <summary>
    /// A set-chain step that trims the value before the next step sets it.
    /// </summary>
    public class TrimmingSetProcessor : IInvocationProcessor
    {
        private readonly IInvocationProcessor _next;

        public TrimmingSetProcessor(IInvocationProcessor next)
        {
            _next = next;
        }

        public void Process(IInvocation invocation, IManagedObjectInterceptor interceptor)
        {
            // Trims argument 0 before handing the invocation on; the value must be a string, and a
            // null value throws at Trim.
            invocation.SetArgumentValue(0, ((string)invocation.GetArgumentValue(0)).Trim());
            _next.Process(invocation, interceptor);
        }
    }

    public class ShapeParameters
    {
        public int Size;

        public ShapeParameters(int size)
        {
            Size = size;
        }

        /// <summary>
        /// Equality and hash use only Size, so two ShapeParameters(2) objects act as the same cache
        /// key.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ShapeParameters;
            return other != null && other.Size == Size;
        }

        public override int GetHashCode()
        {
            return Size;
        }
    }

    public class Shape : IDuplicatable
    {
        public string Kind;
        public int Size;

        public object Duplicate(DuplicationContext ctx)
        {
            // Copies both fields into a new Shape without using the context.
            return new Shape { Kind = Kind, Size = Size };
        }
    }

    [Managed]
    public class ShapeDefinition : ManagedDefinition<ShapeParameters, Shape>
    {
        /// <summary>
        /// A static count of products built, which the library test resets before it counts.
        /// </summary>
        public static int Builds;

        [Id]
        public virtual string Id { get; set; }
        public virtual string Kind { get; set; }

        protected override ShapeParameters CreateEmptyParameterObject()
        {
            // Used when a lookup gives no parameters, so a plain request yields a shape of size 1.
            return new ShapeParameters(1);
        }

        protected override Shape CreateProductObject(ShapeParameters parameters)
        {
            // The library test expects a second request with equal parameters not to reach this
            // method again.
            Builds++;
            return new Shape { Kind = Kind, Size = parameters.Size };
        }

        protected override void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {
            Id = xml.GetAttribute("id");
            Kind = xml.GetAttribute("kind");
        }

        protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            return new XElement(name, new XAttribute("id", Id), new XAttribute("kind", Kind));
        }
    }

    public class Label
    {
    }

    /// <summary>
    /// Overrides no CreateProductObject.
    /// </summary>
    [Managed]
    public class LabelDefinition : ManagedDefinition<Label>
    {
        [Id]
        public virtual string Id { get; set; }

        protected override void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {
            Id = xml.GetAttribute("id");
        }

        protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            return new XElement(name, new XAttribute("id", Id));
        }
    }

    public class Square
    {
        public int Side;
    }

    public class SquareManager : StaticDefinitionManager<ShapeParameters, Square>
    {
        /// <summary>
        /// Only the parameters shape the square; the id asked for plays no part here.
        /// </summary>
        protected override Square CreateProductObject(ShapeParameters parameters)
        {
            return new Square { Side = parameters.Size };
        }
    }
}
