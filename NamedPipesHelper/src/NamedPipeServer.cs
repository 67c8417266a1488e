using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Serilog;
using Common = WELVAVEX.Common;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace NamedPipesHelper
{
    public class NamedPipeServer : IDisposable
    {
        #region Private Members...
        private NamedPipeServerStream pipeServer;
        private ILogger logger;
        private bool disposedValue;
        #endregion

        #region Public Members...
        public CancellationTokenSource CancellationTokenSource { get; private set; }
        #endregion

        #region Constructor...
        public NamedPipeServer(CancellationTokenSource cts)
        {
            CancellationTokenSource = cts;
            logger = Serilogger.Instance;
        }
        #endregion

        #region Public Methods...
        public Task StartServer(string pipeName)
        {
            return Task.Run(() =>
            {
                do
                {
                    pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2);

                    StreamReader sr = new StreamReader(pipeServer);
                    StreamWriter sw = new StreamWriter(pipeServer);

                    try
                    {
                        pipeServer.WaitForConnection();

                        /* notify client that we are ready */
                        RespondToClient(sw, new ResponseItem { CommandType = Enums.CommandType.Connect, ResponseType = Enums.ResponseType.Ready });

                        do
                        {
                            string input = sr.ReadLine();

                            if (!pipeServer.IsConnected) { break; }

                            var messageItem = NamedPipesHelper.MessageHelper.DecodeMessage(input);

                            if (messageItem.CommandType == Enums.CommandType.Quit)
                            {
                                logger.LogMessage(Common.Logger.Enums.LogTo.Memory, Common.Logger.Enums.MessageLevel.Debug, "NamedPipesServer", "QUIT command received.");
                                CancellationTokenSource.Cancel();
                                RespondToClient(sw, new ResponseItem { CommandType = messageItem.CommandType, ResponseType = Enums.ResponseType.OK });
                                /* should now be escaping */
                            }
                            else
                            {
                                /* respond with error */
                                logger.LogMessage(Common.Logger.Enums.LogTo.Memory, Common.Logger.Enums.MessageLevel.Warning, "NamedPipesServer", "UNKNOWN command received.");
                                RespondToClient(sw, new ResponseItem { CommandType = messageItem.CommandType, ResponseType = Enums.ResponseType.Error });
                            }
                        }
                        while (!CancellationTokenSource.IsCancellationRequested);
                    }
                    catch (Exception) { throw; }
                    finally
                    {
                        /* make sure we drain all requests before closing the connection */
                        if (pipeServer.IsConnected)
                        {
                            pipeServer.WaitForPipeDrain();
                            pipeServer.Disconnect();
                        }
                        pipeServer.Dispose();
                    }
                }
                while (!CancellationTokenSource.IsCancellationRequested);
            }, CancellationTokenSource.Token);
        }
        #endregion

        #region Private Methods...
        private void RespondToClient(StreamWriter sw, ResponseItem response)
        {
            string encodedResponse = NamedPipesHelper.MessageHelper.EncodeResponse(response);
            sw.WriteLine(encodedResponse);
            sw.Flush();
            pipeServer.WaitForPipeDrain();
        }
        #endregion

        #region Public Methods...
        public void StopServer()
        {
            Dispose();
        }
        #endregion

        #region IDisposable code...
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    /* stop the server's loop */
                    CancellationTokenSource.Cancel();

                    if (pipeServer != null && pipeServer.IsConnected)
                    {
                        /* make sure we drain all requests before closing the connection */
                        pipeServer.WaitForPipeDrain();
                        pipeServer.Disconnect();
                    }

                    pipeServer?.Dispose();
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
