/*
 * Read-only result holders set once by their constructors: SmaliResult pairs a success flag with a
 * message list, and SmaliError ties a message to a file path, line and column.
 */
using System.Collections.Generic;

namespace ToolWrapper
{
    public class SmaliResult
    {
        public SmaliResult(bool succeeded, List<string> messages)
        {
            Succeeded = succeeded;
            Messages = messages;
        }

        public bool Succeeded { get; private set; }

        public List<string> Messages { get; private set; }

    }

    public class SmaliError
    {
        public SmaliError(string path, string msg, int line, int column)
        {
            Line = line;
            Column = column;
            FilePath = path;
            Message = msg;
        }

        public int Line { get; private set; }

        public int Column { get; private set; }

        public string FilePath { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            return string.Format("[{0},{1}]: {2}", Line, Column, Message);
        }
    }

}
