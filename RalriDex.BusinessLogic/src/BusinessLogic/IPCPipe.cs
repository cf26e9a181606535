/*
 * Runs a named-pipe server that serves clients one after another. Each line a client sends is
 * passed to a callback after the "MPT:\\" prefix is removed. Listen builds the pipe with an access
 * list and starts an asynchronous wait. The connection callback reads until the client closes,
 * disposes that pipe and calls Listen again, so the server re-arms itself after every connection.
 * Name, callback and mode are kept in properties so each new pipe is built the same way.
 */
using RalriDex.Logging;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;

namespace RalriDex.BusinessLogic
{
    public class IPCPipe
    {
        public string _pipeName { get; set; }

        public Action<string> _callBack { get; set; }

        private Mode _userMode { get; set; }

        public enum Mode
        {
            SingleUser,
            MultiUser
        }

        public void Listen(string PipeName, Action<string> callback, Mode userType)
        {
            try
            {
                _pipeName = PipeName;
                _callBack = callback;
                _userMode = userType;

                NamedPipeServerStream pipeServer;

                PipeSecurity ps = new PipeSecurity();
                // Denies remote clients that log on through the network; Windows evaluates deny
                // entries before allow entries, so this outranks the allow rule added next.
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Deny));
                if (_userMode == Mode.MultiUser)
                {
                    ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                    // A max-instances value of -1 means the system maximum. Message mode and
                    // 4024-byte in and out buffers are used, and asynchronous I/O is needed for
                    // BeginWaitForConnection.
                    pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 4024, 4024, ps);
                }
                else
                {
                    // Single-user mode grants read and write only to the current Windows user; the
                    // identity is needed only while the rule is built.
                    using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
                    {
                        ps.AddAccessRule(new PipeAccessRule(currentUser.User, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                    }
                    pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 4024, 4024, ps);
                }

                Print("Pipe created " + _pipeName);


                // Returns at once; WaitForConnectionCallBack runs on a pool thread when a client
                // connects and receives this pipe as its state.
                pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, pipeServer);
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }

        /// <summary>
        /// If EndWaitForConnection fails, reading is skipped; otherwise lines are read until the
        /// client closes. The pipe is disposed at the end of the using block, and the finally then
        /// always calls Listen, so a fresh pipe is created after every connection, whether it
        /// failed or succeeded.
        /// </summary>
        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            try
            {
                Print("Connection call back");
                string str = null;
                using (NamedPipeServerStream pipeServer = (NamedPipeServerStream)iar.AsyncState)
                {
                    bool endwaitconnect = true;

                    try
                    {
                        pipeServer.EndWaitForConnection(iar);
                    }
                    catch
                    {
                        endwaitconnect = false;
                    }

                    if (endwaitconnect)
                    {
                        using (StreamReader sr = new StreamReader(pipeServer))

                            while ((str = sr.ReadLine()) != null)
                            {
                                Print(str);
                                str = RemoveProtocol(str);
                                // Invoked on the pipe's thread once per line, so "MPT:\\job42"
                                // reaches the callback as "job42".
                                _callBack.Invoke(str);
                            }

                    }
                }
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
            finally
            {
                Listen(_pipeName, _callBack, _userMode);
            }
        }

        /// <summary>
        /// Removes every occurrence of MPT:\\ in all-upper or all-lower case only, so mixed case
        /// such as Mpt:\\ stays; null, empty or whitespace input gives an empty string.
        /// </summary>
        public static string RemoveProtocol(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return string.Empty;

            message = message.Replace("MPT:\\\\", "");
            message = message.Replace("mpt:\\\\", "");

            return message;
        }


        private void Print(string message)
        {
        }
    }
}
