/*
 * Replaces an operation's DataContractSerializer behavior with one that creates
 * NetDataContractSerializer instances, each paired with a binder that limits which types the
 * incoming data may name. ReplaceDataContractSerializerBehavior does the swap on an
 * OperationDescription. After that, both CreateSerializer overloads build a serializer whose
 * binder is seeded from the serialized type and its known types. During deserialization,
 * BindToType resolves each type name and rejects any type that IsAllowed refuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using PoweredBy.MigrationInterface;

namespace PoweredBy.MigrationInterface
{
	/// <summary>
	/// Represents an operation behavior that serializes and deserializes using the <see cref="System.Runtime.Serialization.NetDataContractSerializer"/>.
	/// </summary>
	public class NetDataContractSerializerOperationBehavior : DataContractSerializerOperationBehavior
	{
		/// <summary>
		/// Internal, so instances are created inside this assembly, such as by
		/// ReplaceDataContractSerializerBehavior.
		/// </summary>
		internal NetDataContractSerializerOperationBehavior(OperationDescription operation)
			: base(operation)
		{
		}

		/// <summary>
	/// Creates a serializer for the specified type, name, and namespace
	/// </summary>
	/// <param name="type">The type to serialize</param><param name="name">The name to serialize to</param><param name="ns">The namespace to serialize to</param><param name="knownTypes">A list of known types</param>
	/// <returns>
	/// The <see cref="T:System.Runtime.Serialization.XmlObjectSerializer"/> used to serialize the object.
	/// </returns>
		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			// Each serializer gets its own binder, so the accepted assemblies come only from this
			// type and its known types.
			return new NetDataContractSerializer(name, ns) { Binder = new AllowedTypesBinder(type, knownTypes) };
		}

		/// <summary>
	/// Creates a serializer for a specified type and a root name and namespace using known types from a specified list.
	/// </summary>
	/// <param name="type">The type of object to serialize.</param><param name="name">The root name to use in the serialization.</param><param name="ns">The root namespace to use in the serialization.</param><param name="knownTypes">A list of types to use during serialization.</param>
	/// <returns>
	/// The <see cref="T:System.Runtime.Serialization.XmlObjectSerializer"/> used to serialize the object.
	/// </returns>
		public override XmlObjectSerializer CreateSerializer(Type type, System.Xml.XmlDictionaryString name, System.Xml.XmlDictionaryString ns, IList<Type> knownTypes)
		{
			// Matches the string overload, so the restricting binder is attached whichever
			// overload the base behavior calls.
			return new NetDataContractSerializer(name, ns) { Binder = new AllowedTypesBinder(type, knownTypes) };
		}

		internal static NetDataContractSerializerOperationBehavior ReplaceDataContractSerializerBehavior(OperationDescription operation)
		{
			NetDataContractSerializerOperationBehavior ndcsoperationBehavior_ = null;
			// If the operation has no DataContractSerializerOperationBehavior, it is left
			// untouched and null is returned. Otherwise the old behavior is removed before the
			// replacement is added, so the operation keeps a single serializer behavior.
			DataContractSerializerOperationBehavior dcsoperationBehavior_ = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
			if (dcsoperationBehavior_ != null)
			{
				ndcsoperationBehavior_ = new NetDataContractSerializerOperationBehavior(operation);
				operation.Behaviors.Remove(dcsoperationBehavior_);
				operation.Behaviors.Add(ndcsoperationBehavior_);
				return ndcsoperationBehavior_;
			}
			return null;
		}

		private sealed class AllowedTypesBinder : SerializationBinder
		{
			/// <summary>
			/// Holds non-generic framework types plus open generic definitions; a constructed type
			/// such as List&lt;int&gt; passes through its definition List&lt;&gt; and its argument
			/// int, which is primitive.
			/// </summary>
			private static readonly HashSet<Type> _frameworkTypes = new HashSet<Type> { typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid), typeof(Uri), typeof(Nullable<>), typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>) };
			/// <summary>
			/// Assemblies of the seed types and their generic arguments; assemblies loaded from the
			/// global assembly cache are never added.
			/// </summary>
			private readonly HashSet<System.Reflection.Assembly> _assemblies = new HashSet<System.Reflection.Assembly>();

			/// <summary>
			/// A null knownTypes list is accepted and seeds only from type.
			/// </summary>
			public AllowedTypesBinder(Type type, IList<Type> knownTypes)
			{
				AddAssemblies(type);
				if (knownTypes != null)
					foreach (Type t in knownTypes)
						AddAssemblies(t);
			}

			/// <summary>
			/// Arrays, pointers and by-ref types reduce to their element type, and generic
			/// arguments are followed recursively; for Dictionary&lt;string, T&gt;[] the array
			/// reduces to the dictionary, and only the assemblies of the dictionary, string and T
			/// that are outside the cache are added.
			/// </summary>
			private void AddAssemblies(Type t)
			{
				if (t == null)
					return;
				if (t.HasElementType)
				{
					AddAssemblies(t.GetElementType());
					return;
				}
				if (!t.Assembly.GlobalAssemblyCache)
					_assemblies.Add(t.Assembly);
				if (t.IsGenericType)
					foreach (Type a in t.GetGenericArguments())
						AddAssemblies(a);
			}

			/// <summary>
			/// Checks run in order: an element type stands for its array, and a constructed generic
			/// needs both its definition and every argument allowed. Delegates are refused before
			/// the assembly check, so a delegate from a seeded assembly is still rejected.
			/// Primitives and enums from any assembly pass.
			/// </summary>
			private bool IsAllowed(Type t)
			{
				if (t.HasElementType)
					return IsAllowed(t.GetElementType());
				if (t.IsGenericType && !t.IsGenericTypeDefinition)
					return IsAllowed(t.GetGenericTypeDefinition()) && t.GetGenericArguments().All(IsAllowed);
				if (typeof(Delegate).IsAssignableFrom(t))
					return false;
				return t.IsPrimitive || t.IsEnum || _frameworkTypes.Contains(t) || _assemblies.Contains(t.Assembly);
			}

			public override Type BindToType(string assemblyName, string typeName)
			{
				// With throwOnError false, an unresolvable name yields null and fails with the
				// same SerializationException as a disallowed type.
				Type t = Type.GetType(typeName + ", " + assemblyName, false);
				if (t == null || !IsAllowed(t))
					throw new SerializationException("Type '" + typeName + "' is not allowed.");
				return t;
			}
		}
	}
}
