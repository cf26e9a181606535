/*
 * A serializable record that pairs a client id with a printers string and a message. All three
 * fields start null and are not checked.
 */
using System;

namespace RalriDex.Core.Models
{
    [Serializable]
    public class PrintersInformation
    {
        private string clientId;
        private string printers;
        private string message;

        public string ClientId { get => clientId; set => clientId = value; }
        public string Printers { get => printers; set => printers = value; }
        public string Message { get => message; set => message = value; }
    }
}
