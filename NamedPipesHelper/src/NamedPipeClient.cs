using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Serilog;
using Common = WELVAVEX.Common;
using System;
using System.IO;
using System.IO.Pipes;

namespace NamedPipesHelper
{
    public class NamedPipeClient : IDisposable
    {
        #region Private Members...
        private NamedPipeClientStream pipeClient;
        private StreamReader streamReader;
        private StreamWriter streamWriter;
        private string pipeName;
        private ILogger logger;
        #endregion

        public NamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
            logger = Serilogger.Instance;

            pipeClient = new NamedPipeClientStream(".", pipeName, System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.None);

            streamReader = new StreamReader(pipeClient);
            streamWriter = new StreamWriter(pipeClient);
        }

        #region Command Methods...
        public bool RequestServerQuit()
        {
            MessageItem item = new MessageItem { CommandType = Enums.CommandType.Quit };

            var response = SendMessageToServer(item);

            if (pipeClient.IsConnected)
                pipeClient.Close();

            return response.ResponseType == Enums.ResponseType.OK;
        }
        #endregion

        #region Private Methods...
        private ResponseItem SendMessageToServer(MessageItem messageItem)
        {
            var encodedMessage = NamedPipesHelper.MessageHelper.EncodeMessage(messageItem);

            if (!pipeClient.IsConnected)
            {
                pipeClient.Connect(2000);

                /* check that we are connecting to the server */
                var response = NamedPipesHelper.MessageHelper.DecodeResponse(streamReader.ReadLine());
                switch (response.ResponseType)
                {
                    case Enums.ResponseType.OK:
                    case Enums.ResponseType.Error:
                    case Enums.ResponseType.Unknown:
                        logger.LogMessage(Common.Logger.Enums.LogTo.Console, Common.Logger.Enums.MessageLevel.Warning, "NamedPipesClient", "Invalid response from server.");
                        throw new Exception("Invalid response from server.");
                }
            }

            streamWriter.WriteLine(encodedMessage);
            streamWriter.Flush();
            pipeClient.WaitForPipeDrain();

            return NamedPipesHelper.MessageHelper.DecodeResponse(streamReader.ReadLine());
        }
        #endregion

        #region IDisposable code...
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    streamReader.Close();
                    streamWriter.Close();
                    pipeClient.Close();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
        #endregion
    }
}
