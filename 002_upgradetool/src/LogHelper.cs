using System;
using System.IO;
using log4net;
using log4net.Config;

public class LogHelper
{
    // The predefined log
    public static readonly log4net.ILog logdefault = log4net.LogManager.GetLogger("default");
    /// <summary>
    /// Separate logger used only by WriteLog, which attaches the exception to the entry.
    /// </summary>
    public static readonly log4net.ILog logerror = log4net.LogManager.GetLogger("logerror");
    // Note that we do not build the instance
    private LogHelper()
    {
    }

    /// <summary>
    /// Log handling
    /// 
    /// SetConfig() --- <configuration><log4net><!--Defines an output destination here, here we define two-one for the console,one for the file. It is called root because it is the root output destination,
    /// Any output destinations defined in the section <logger> will inherit from the root--><root><level value = ""ALL"" /><appender-ref ref = ""Console"" /><!--Console--><appender-ref ref = ""File"" /><!-- file--></root></log4net></configuration>
    /// </summary>
    public static void SetConfig()
    {
        // Reads the log4net section from the application's own config file.
        XmlConfigurator.Configure();
    }
    public static void SetConfig(FileInfo configFile)
    {
        XmlConfigurator.Configure(configFile);
    }
    public enum LOG_LEVEL
    {
        LOG_LEVEL_INFO,
        LOG_LEVEL_WARN,
        LOG_LEVEL_ERROR
    }
    public static void WriteLogWithLvl(LOG_LEVEL logLevel, String info)
    {
        // Only Info is held back here; log4net checks the Warn and Error levels itself.
        if (logLevel == LOG_LEVEL.LOG_LEVEL_INFO && logdefault.IsInfoEnabled == false) { 
        return;
        }
        switch (logLevel)
        {
            case LOG_LEVEL.LOG_LEVEL_INFO:
                logdefault.Info(info);
                break;
            case LOG_LEVEL.LOG_LEVEL_WARN:
                logdefault.Warn(info);
                break;

            case LOG_LEVEL.LOG_LEVEL_ERROR:
                logdefault.Error(info);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Writes to the logerror logger only, and only when Error is enabled for it.
    /// </summary>
    public static void WriteLog(String info,Exception se) {
        if (logerror.IsErrorEnabled) { 
            logerror.Error(info, se);
        }

    }
}
