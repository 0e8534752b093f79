/*
 * Loads log4net settings from an XML resource embedded in this assembly into the assembly's logger
 * repository, once per process. It then hands out the logger named after the assembly from that
 * repository.
 */
namespace Torronix.Apis.Logging.Log4Net
{
  using System.IO;
  using System.Reflection;
  using global::log4net;
  using global::log4net.Config;
  using global::log4net.Core;
  using global::log4net.Repository;

  public interface ILog4NetManager
  {
    ILog GetLogger();
  }

  public class Log4NetManager : ILog4NetManager
  {
    private static readonly ILoggerRepository loggerRepository;

    /// <summary>
    /// Runs once, before the type is first used. If the resource is missing, callers see the
    /// exception wrapped in a TypeInitializationException.
    /// </summary>
    static Log4NetManager()
    {
      var assembly = typeof(Log4NetManager).Assembly;
      loggerRepository = LoggerManager.GetRepository(assembly);

      var log4netConfig = new System.Xml.XmlDocument();
      var path = $"{typeof(Log4NetManager).Namespace}.Log4net.xml";
      using (var stream = assembly.GetManifestResourceStream(path))
      {
        if (stream == null)
        {
          throw new FileNotFoundException("Could not load embedded resource stream for log4net.", path);
        }

        log4netConfig.Load(stream);
      }

      XmlConfigurator.Configure(loggerRepository, log4netConfig.DocumentElement);
    }

    public ILog GetLogger()
    {
      // Every call asks for the same logger name, which is the assembly's simple name.
      var libraryAssemblyName = typeof(Log4NetManager).Assembly.GetName().Name;

      return LogManager.GetLogger(loggerRepository.Name, libraryAssemblyName);
    }
  }
}
