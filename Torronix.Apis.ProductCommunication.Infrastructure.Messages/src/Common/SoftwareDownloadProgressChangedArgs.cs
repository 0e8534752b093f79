using System.ComponentModel;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	/// <summary>
	/// EventHandler with arguments, which notifies the client about how percent of the operation that is done.
	/// </summary>
	public class SoftwareDownloadProgressChangedArgs : ProgressChangedEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SoftwareDownloadProgressChangedArgs" /> class.
		/// </summary>
		/// <param name="progressPercentage">The progress percentage.</param>
		public SoftwareDownloadProgressChangedArgs(int progressPercentage) : base(progressPercentage, null)
		{

		}
	}
}
