// Stand-in for the InShop engine: its logging (Misc.Logging). Messages are kept in memory.
using System;
using System.Collections.Generic;

namespace Quaretix.InShop.Misc.Logging
{
    public enum LogFileIdentifier { BusinessLayer, lfiPublicLayer }

    public enum LONGACTIONS { LYGET_USER_TEXT_BY_IDENT, LYGET_IMAGE_IDENT_BY_NAME }

    public interface ILogger
    {
        void Write(string message);
        void LogException(Exception e);
    }

    public class SQLActionLogRequest
    {
        public SQLActionLogRequest(LogFileIdentifier file, object action, string a, string b, string c, string d, string e)
        {
            Text = string.Join(" ", file, action, a, b, c, d, e);
        }
        public string Text { get; private set; }
    }

    public class LogObject : ILogger
    {
        public readonly List<string> Messages = new List<string>();

        public void Write(string message)
        {
            lock (Messages) Messages.Add(message);
        }

        public void LogException(Exception e) { Write(e.ToString()); }

        public Guid StartAction(SQLActionLogRequest request)
        {
            Write(request.Text);
            return Guid.NewGuid();
        }

        public void FinishAction(Guid id) { }
    }
}
