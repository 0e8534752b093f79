namespace Torronix.ApciPlus.Logging
{
	/// <summary>
	/// Mutable holder that pairs a log with its configuration; the parameterless constructor leaves
	/// both null until they are set.
	/// </summary>
	class PairOfLogAndConfig
	{
		internal PairOfLogAndConfig()
		{
		}
		public PairOfLogAndConfig(IApciLog log, ApplicationLogConfiguration configuration)
		{
			Log = log;
			Configuration = configuration;
		}
		public IApciLog Log { get; set; }
		public ApplicationLogConfiguration Configuration { get; set; }
	}
}
