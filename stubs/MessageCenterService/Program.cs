// Stand-in for the message-center background service that MessageCenterUI (part 004) talks to:
// it serves the UI's pipe, sends the messages of a script file and prints each line the UI sends.
// Wire protocol: the comment at the top of 004_MessageCenterUI/src/Common/IPCHelper.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using MessageCenterUI;

namespace MessageCenterService
{
    static class Program
    {
        const string PIPE_NAME = "MessageCenterUI.Ipc";

        // The enum that a reply's Event number belongs to, by message name.
        static readonly Dictionary<string, Type> ReplyEvents = new Dictionary<string, Type>
        {
            { "UIReply", typeof(ConstDefine.REPLY_EVENT) },
            { "DocReply", typeof(ConstDefine.DOC_REPLY_EVENT) },
            { "ClipboardReply", typeof(ConstDefine.CLIPBOARD_REPLY_EVENT) },
            { "SyncRequire", typeof(ConstDefine.PHONE_REPLY_EVENT) },
            { "ToolsReply", typeof(ConstDefine.TOOLS_REPLY_EVENT) },
            { "NewFuncReply", typeof(ConstDefine.NEW_FUNC_REPLY_EVENT) },
        };

        static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: MessageCenterService.exe SCRIPT [--once]");
                return 2;
            }
            string[] script = File.ReadAllLines(args[0]);
            do
            {
                Serve(script);
            } while (!args.Contains("--once"));
            return 0;
        }

        /// <summary>
        /// Waits for one UI, plays the script to it on a second thread and prints what it sends
        /// until it closes the pipe.
        /// </summary>
        static void Serve(string[] script)
        {
            using (var pipe = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                Console.WriteLine("waiting for MessageCenterUI on pipe " + PIPE_NAME);
                pipe.WaitForConnection();
                Console.WriteLine("connected");
                new Thread(() => Play(pipe, script)) { IsBackground = true }.Start();
                using (var reader = new StreamReader(pipe, new UTF8Encoding(false)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Console.WriteLine("recv " + Describe(line));
                    }
                }
                Console.WriteLine("disconnected");
            }
        }

        /// <summary>
        /// Script lines: "Name {data}" sends {"msg":"Name","data":{data}} ({} when no data),
        /// "sleep MS" waits, "#..." and blank lines are skipped. ${now} and ${sec} become the
        /// current time in ms and in seconds since 1970, ${now-60000} and the like shift it.
        /// </summary>
        static void Play(Stream pipe, string[] script)
        {
            try
            {
                for (int i = 0; i < script.Length; i++)
                {
                    string line = script[i].Trim();
                    if (line == "" || line.StartsWith("#"))
                    {
                        continue;
                    }
                    string[] parts = line.Split(new[] { ' ' }, 2);
                    if (parts[0] == "sleep")
                    {
                        Thread.Sleep(int.Parse(parts[1]));
                        continue;
                    }
                    string data = parts.Length > 1 ? ExpandTime(parts[1]) : "{}";
                    try
                    {
                        Parse(data);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"script line {i + 1}: bad data, skipped: {e.Message}");
                        continue;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes("{\"msg\":\"" + parts[0] + "\",\"data\":" + data + "}\n");
                    pipe.Write(bytes, 0, bytes.Length);
                    pipe.Flush();
                    Console.WriteLine("sent " + parts[0]);
                }
                Console.WriteLine("script done");
            }
            catch (IOException e)
            {
                Console.WriteLine("send stopped: " + e.Message);
            }
        }

        static string ExpandTime(string text)
        {
            long ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return Regex.Replace(text, @"\$\{(now|sec)([+-]\d+)?\}", m =>
            {
                long value = m.Groups[1].Value == "now" ? ms : ms / 1000;
                return (value + (m.Groups[2].Success ? long.Parse(m.Groups[2].Value) : 0)).ToString();
            });
        }

        static XElement Parse(string json)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                return XElement.Load(reader);
            }
        }

        /// <summary>
        /// The line as received, followed by the name of its Event number where it has one.
        /// </summary>
        static string Describe(string line)
        {
            try
            {
                XElement root = Parse(line);
                Type events;
                XElement number = root.Element("data")?.Element("Event");
                if (number != null && ReplyEvents.TryGetValue((string)root.Element("msg"), out events))
                {
                    return line + "  (" + Enum.GetName(events, (int)number) + ")";
                }
            }
            catch (Exception e)
            {
                return line + "  (not JSON: " + e.Message + ")";
            }
            return line;
        }
    }
}
