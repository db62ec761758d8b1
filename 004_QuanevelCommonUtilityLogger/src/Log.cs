/*
 * Static front over four named log4net loggers and a web logger, each fetched through
 * LogManager.Instance. The first use of this class therefore builds LogManager and configures
 * log4net before any logger is obtained. Every method checks its logger's level flag before
 * writing, so a disabled level costs only that check. The Error overloads given type "0" also send
 * the error text to LogManager.ErrorInfoUpload before writing locally. The default "1" writes
 * locally only, and LogManager's own failure paths pass "1".
 */
using System;

namespace Quanevel.Common.Utility.Logger
{
    /// <summary>
    /// 日志输出
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Static initializers run in textual order, so this one is what creates
        /// LogManager.Instance and loads the configuration. LoggingForm picks its colours by these
        /// logger names, compared in lower case.
        /// </summary>
        internal static readonly log4net.ILog LogInfo = LogManager.Instance.GetLogger("loginfo");
        internal static readonly log4net.ILog LogError = LogManager.Instance.GetLogger("logerror");
        internal static readonly log4net.ILog LogDebug = LogManager.Instance.GetLogger("logdebug");
        internal static readonly log4net.ILog LogWarning = LogManager.Instance.GetLogger("logwarning");

        /// <summary>
        /// Only the Error(Exception) overload writes here, with an empty message and the exception
        /// attached.
        /// </summary>
        protected static readonly log4net.ILog LogWeb = LogManager.Instance.GetLogger("logweb");

        public enum Module
        {
            Login = 0, /// 教学助手登入登出
            PreResource, ///备课资源下载
            PreLearning,  ///备课学习日记
            Courseware,  ///电子教材下载
            Classroom,  ///卡片推送记录
            OnlineTest,
            Homework
        }

        /// <summary>
        /// 详细信息
        /// </summary>
        /// <param name="info"></param>
        public static void Info(object info)
        {
            if (LogInfo.IsInfoEnabled)
            {
                LogInfo.Info(info);
            }
        }

        /// <summary>
        /// 详细信息（支持格式化字符串）
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void InfoFormat(string format, params object[] args)
        {
            if (LogInfo.IsInfoEnabled)
            {
                LogInfo.InfoFormat(format, args);
            }
        }

        /// <summary>
        /// 错误日志
        /// </summary>
        /// <param name="error"></param>
        public static void Error(object error, string functionPoint = "", string type = "1")
        {
            // The upload runs first and on the caller's thread. ErrorInfoUpload catches its own
            // failures, but error.ToString() needs a non-null error on this path.
            if (type == "0")
            {
                LogManager.ErrorInfoUpload(error.ToString(), functionPoint, exceptionType: 0);
            }

            if (LogError.IsErrorEnabled)
            {
                LogError.Error(error);
            }
        }

        public static void Error(Exception ex, string functionPoint = "", string type = "1")
        {
            if (type == "0")
            {
                // Only the message is uploaded; the local loggers below get the exception object
                // itself.
                LogManager.ErrorInfoUpload(ex.Message, functionPoint, exceptionType: 0);
            }
            
            if (LogError.IsErrorEnabled)
            {
                LogError.Error(ex.Message, ex);
            }

            if (LogWeb.IsErrorEnabled)
            {
                LogWeb.Error("", ex);
            }
        }

        public static void Error(object info, Exception se, string functionPoint = "", string type = "1")
        {
            if (type == "0")
            {
                // The upload carries the exception's message, not info; info is only written
                // locally alongside se.
                LogManager.ErrorInfoUpload(se.Message, functionPoint, exceptionType: 0);
            }

            if (LogError.IsErrorEnabled)
            {
                LogError.Error(info, se);
            }
        }

        /// <summary>
        /// Unlike the Error overloads, this one never uploads.
        /// </summary>
        public static void ErrorFormat(string format, params object[] args)
        {
            if (LogError.IsErrorEnabled)
            {
                LogError.ErrorFormat(format, args);
            }
        }


        /// <summary>
        /// 调试
        /// </summary>
        /// <param name="info"></param>
        public static void Debug(object info)
        {
            if (LogDebug.IsDebugEnabled)
            {
                LogDebug.Debug(info);
            }
        }

        public static void Debug(object info, Exception se)
        {
            if (LogDebug.IsDebugEnabled)
            {
                LogDebug.Debug(info, se);
            }
        }

        public static void DebugFormat(string format, params object[] args)
        {
            if (LogDebug.IsDebugEnabled)
            {
                LogDebug.DebugFormat(format, args);
            }
        }

        /// <summary>
        /// 警告
        /// </summary>
        /// <param name="info"></param>
        public static void Warn(object info)
        {
            if (LogWarning.IsWarnEnabled)
            {
                LogWarning.Warn(info);
            }
        }

        public static void Warn(object info, Exception ex)
        {
            if (LogWarning.IsWarnEnabled)
            {
                LogWarning.Warn(info, ex);
            }
        }

        public static void WarnFormat(string format, params object[] args)
        {
            if (LogWarning.IsWarnEnabled)
            {
                LogWarning.WarnFormat(format, args);
            }
        }

        public static void Web(object info, Exception ex)
        {
         
        }
    }
}
