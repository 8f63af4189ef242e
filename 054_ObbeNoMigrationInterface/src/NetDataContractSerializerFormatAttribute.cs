using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace PoweredBy.MigrationInterface
{
	/// <summary>
	/// Put on a service contract or an operation so that its messages are serialized with the
	/// <see cref="System.Runtime.Serialization.NetDataContractSerializer"/>, by swapping each
	/// operation's DataContractSerializerOperationBehavior for a <see cref="NetDataContractSerializerOperationBehavior"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Method)]
	public class NetDataContractSerializerFormatAttribute : Attribute, IOperationBehavior, IContractBehavior
	{
		public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
		{
		}

		public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
		{
			ReplaceSerializerBehavior(description);
		}

		public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
		{
			ReplaceSerializerBehavior(description);
		}

		public void Validate(OperationDescription description)
		{
		}

		public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			ReplaceSerializerBehaviors(contractDescription);
		}

		public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
		{
			ReplaceSerializerBehaviors(contractDescription);
		}

		public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
		{
		}

		private static void ReplaceSerializerBehaviors(ContractDescription contractDescription)
		{
			foreach (OperationDescription operation in contractDescription.Operations)
			{
				ReplaceSerializerBehavior(operation);
			}
		}

		private static void ReplaceSerializerBehavior(OperationDescription description)
		{
			var behavior = description.Behaviors.Find<DataContractSerializerOperationBehavior>();
			if (behavior != null && !(behavior is NetDataContractSerializerOperationBehavior))
			{
				description.Behaviors.Remove(behavior);
				description.Behaviors.Add(new NetDataContractSerializerOperationBehavior(description));
			}
		}
	}
}
