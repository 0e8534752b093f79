/*
 * A response that also serves as ISetEcuNormalModeResults and carries one flag. The constructor is
 * internal, so only this assembly can create it.
 */
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587
{
	internal class J1587SetECUInNormalModeResponse : ResponseBase, ISetEcuNormalModeResults
	{
		public bool LoginStatusUnknown { get; }

		internal J1587SetECUInNormalModeResponse(bool loginStatusUnknown)
		{
			LoginStatusUnknown = loginStatusUnknown;
		}
	}
}
