/*
 * A small logging facade. Each Logger carries a name, formats a timestamped line, prints it to the
 * console and hands it to subscribers of the static LoggedEntry delegate on a thread-pool thread.
 * Flush only waits, giving queued deliveries time to finish before subscribers detach.
 */
using System;
using System.Threading;

namespace UWPAppTuner
{
    public class Logger
    {
        public enum Level
        {
            TRACE,
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL
        }

        public static EventHandler<String> LoggedEntry;

        /// <summary>
        /// Returns a new instance on each call; nothing is cached.
        /// </summary>
        public static Logger GetLogger(String name)
        {
            return new Logger(name);
        }

        public String Name { get; private set; }

        private Logger(String name)
        {
            if(name == null)
            {
                this.Name = "null";
            }
            else
            {
                this.Name = name;
            }
        }

        public void log(Level level, Object message)
        {
            if(message == null)
            {
                message = "null";
            }

            try
            {
                // Example line: 14:05:09.1234 [App] INFO  Showing UI.
                String value = DateTime.Now.ToString("HH:mm:ss.ffff") + " [" + Name + "] " + level + "  " + message;

                Console.WriteLine(value);
                // Delivery runs on the thread pool so that subscribers such as the file writer do
                // not block the caller. Subscribers must therefore handle calls from several
                // threads at once.
                ThreadPool.QueueUserWorkItem(EventThread, value);
            }
            catch(Exception e)
            {
                String value = Level.ERROR + " Unable to write message to log. " +e.ToString();
                Console.WriteLine(value);
                ThreadPool.QueueUserWorkItem(EventThread, value);
            }
        }

        private void EventThread(Object o)
        {
            LoggedEntry?.Invoke(this, (String)o);
        }
        
        public static void Flush()
        {
            // Does not track queued work items, so entries still pending after one second are not
            // waited for.
            Thread.Sleep(1000);
        }

        public void trace(Object message)
        {
            log(Level.TRACE, message);
        }

        public void debug(Object message)
        {
            log(Level.DEBUG, message);
        }

        public void info(Object message)
        {
            log(Level.INFO, message);
        }

        public void warn(Object message)
        {
            log(Level.WARN, message);
        }

        public void error(Object message)
        {
            log(Level.ERROR, message);
        }

        public void fatal(Object message)
        {
            log(Level.FATAL, message);
        }
    }
}
