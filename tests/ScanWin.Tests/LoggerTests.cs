using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NamedPipesHelper;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using Xunit;

namespace ScanWin.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void Nfo_TextHasStatisticsThenMessages_XmlHasBoth()
        {
            var logger = Serilogger.Instance;
            var id = Guid.NewGuid().ToString("N");
            logger.LogStatistic("Stat " + id, "1");
            logger.LogStatistic("Stat " + id, "2");
            logger.LogMessage(LogTo.Memory, MessageLevel.Warning, "Source" + id, "Message " + id);
            logger.LogMessage(LogTo.FileOnly, MessageLevel.UltraVerboseLogging, "Source" + id, "Ultra " + id);
            var textFile = Path.Combine(Path.GetTempPath(), id + "-NFO.txt");
            var xmlFile = Path.Combine(Path.GetTempPath(), id + "-MRNFO.xml");

            logger.SaveAsText(textFile);
            logger.Save(xmlFile);

            var text = File.ReadAllText(textFile);
            Assert.Contains("Stat " + id + ": 2" + Environment.NewLine, text);
            Assert.Contains("[Warning] Source" + id + ": Message " + id, text);
            Assert.True(text.IndexOf("Stat " + id) < text.IndexOf("Message " + id));
            Assert.DoesNotContain("Ultra " + id, text);
            var xml = XDocument.Load(xmlFile).Root;
            Assert.Equal("MRNFO", xml.Name.LocalName);
            Assert.Equal("2", xml.Element("Statistics").Elements().Single(x => (string)x.Attribute("Name") == "Stat " + id).Attribute("Value").Value);
            var message = xml.Element("Messages").Elements().Single(x => (string)x.Attribute("Source") == "Source" + id);
            Assert.Equal(("Warning", "Message " + id), (message.Attribute("Level").Value, message.Value));
            File.Delete(textFile);
            File.Delete(xmlFile);
        }

        [Fact]
        public void MessageHelper_RoundTripsMessagesAndResponses()
        {
            var message = MessageHelper.DecodeMessage(MessageHelper.EncodeMessage(new MessageItem { CommandType = Enums.CommandType.Quit }));
            var encoded = MessageHelper.EncodeResponse(new ResponseItem { CommandType = Enums.CommandType.Quit, ResponseType = Enums.ResponseType.OK, Content = "a b" });
            var response = MessageHelper.DecodeResponse(encoded);

            Assert.Equal(Enums.CommandType.Quit, message.CommandType);
            Assert.DoesNotContain("\n", encoded);
            Assert.Equal((Enums.CommandType.Quit, Enums.ResponseType.OK, "a b"), (response.CommandType, response.ResponseType, response.Content));
        }

        [Fact]
        public void NamedPipeServer_StopServer_EndsTheWaitingServer()
        {
            new NamedPipeServer(new CancellationTokenSource()).StopServer();

            var cancellationTokenSource = new CancellationTokenSource();
            var server = new NamedPipeServer(cancellationTokenSource);
            var task = server.StartServer("ScanWinTest" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Thread.Sleep(500); // waiting for a client

            server.StopServer();
            Assert.True(cancellationTokenSource.IsCancellationRequested);
            Assert.True(SpinWait.SpinUntil(() => task.IsCompleted, 5000));
        }
    }
}
