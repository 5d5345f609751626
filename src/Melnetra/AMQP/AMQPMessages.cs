/*
 * Groups the message types sent over AMQP as nested classes. RequestServerMessage implements
 * IMessage, and its MessageType is what SendJson writes into the X-Message-Type header as the
 * enum's integer: RequestServer is 0 and ServerStarted is 1.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Melnetra.AMQP {

    public class AMQPMessages {

        #region Special Messages

        public class MessageFromWebStomp {
            public string command;
            public Dictionary<string, object> headers;
            public string body;
        }

        #endregion

        #region Auth Messages

        public class RequestServerMessage : IMessage {
            public string Version;
            public PlatformExtraInfo.Platform Platform;
            public Dictionary<string, string> Args;

            public AMQPMessages.MessageType MessageType {
                get { return MessageType.RequestServer; }
            }

            /// <summary>
            /// Adds or overwrites, so setting the same key twice keeps only the last value; Args is
            /// created on first use.
            /// </summary>
            public void AddArgument(string arg, string value) {
                if (null == Args) {
                    Args = new Dictionary<string, string>();
                }

                if (Args.ContainsKey(arg)) {
                    Args[arg] = value;
                } else {
                    Args.Add(arg, value);
                }
            }

            /// <summary>
            /// Each pair becomes a space-led "key:value", so {"map":"forest"} gives " map:forest",
            /// in the dictionary's enumeration order. Null or empty Args gives an empty string.
            /// </summary>
            public string GetArgumentString() {
                if (null == Args || Args.Count == 0) {
                    return string.Empty;
                } else {
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, string> kvp in Args) {
                        sb.AppendFormat(" {0}:{1}", kvp.Key, kvp.Value);
                    }
                    return sb.ToString();
                }
            }

            public override string ToString() {
                return string.Format("[{0}] Version: {1}", MessageType, Version);
            }
        }

        #endregion

        public enum MessageType {
            RequestServer,
            ServerStarted
        }

    }
}
