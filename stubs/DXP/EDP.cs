// Stand-in of the host suite's workspace and its Messages panel, printed to standard output.
using System;
using System.Collections.Generic;

namespace EDP
{
    public interface IDXPWorkSpace
    {
        void DM_ShowMessageView();
    }

    public class DXPWorkSpace : IDXPWorkSpace
    {
        internal readonly DXPMessagesManager MessagesManager = new DXPMessagesManager();

        /// <summary>
        /// Prints the messages held for the workspace.
        /// </summary>
        public void DM_ShowMessageView()
        {
            foreach (var message in MessagesManager.Messages)
            {
                Console.WriteLine(message.Value);
            }
        }
    }

    public static class IDXPWorkSpaceHelper
    {
        public static IDXPMessagesManager DM_MessagesManager(IDXPWorkSpace workSpace) => ((DXPWorkSpace)workSpace).MessagesManager;
    }

    public interface IDXPMessagesManager
    {
        void ClearMessagesForDocument(string documentName);
        void AddMessage(string messageClass, string messageText, string messageSource, string messageDocument, string callbackProcess, string callbackParameters, int imageIndex, bool replaceLastMessage, string detailsCallbackProcess, string detailsCallbackParameters);
    }

    /// <summary>
    /// Keeps each message as its document and its printed line.
    /// </summary>
    internal class DXPMessagesManager : IDXPMessagesManager
    {
        internal readonly List<KeyValuePair<string, string>> Messages = new List<KeyValuePair<string, string>>();

        public void ClearMessagesForDocument(string documentName) => Messages.RemoveAll(m => m.Key == documentName);

        public void AddMessage(string messageClass, string messageText, string messageSource, string messageDocument, string callbackProcess, string callbackParameters, int imageIndex, bool replaceLastMessage, string detailsCallbackProcess, string detailsCallbackParameters)
        {
            if (replaceLastMessage && Messages.Count > 0) Messages.RemoveAt(Messages.Count - 1);
            Messages.Add(new KeyValuePair<string, string>(messageDocument, messageClass + " " + messageDocument + ": " + messageText + " (" + messageSource + ")"));
        }
    }

    public static class DXPConstant
    {
        /// <summary>
        /// Image indices of the Messages panel for information, warning, error and fatal error.
        /// </summary>
        public static readonly int[] ImageIndexErrorLevels = { 0, 1, 2, 3 };
    }
}
