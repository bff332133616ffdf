using System;
using System.IO;
using System.Net;
using System.Threading;

namespace BackgroundServices.Utils
{
    /// <summary>
    /// A singleton that turns asynchronous requests into blocking calls. The lock allows one
    /// request at a time, because the shared event and result fields would otherwise be
    /// overwritten.
    /// </summary>
    public class WebRequestWrapper
    {
        ManualResetEvent evt = new ManualResetEvent(false);
        string responseText;
        byte[] responseBytes;

        private WebRequestWrapper()
        {
        }

        private static Lazy<WebRequestWrapper> instance = new Lazy<WebRequestWrapper>(() =>
        {
            return new WebRequestWrapper();
        });

        public static WebRequestWrapper Instance
        {
            get { return instance.Value; }
        }

        public string GetStringFromURL(string url)
        {
            lock (this)
            {
                try
                {
                    evt.Reset();
                    responseText = null;

                    var request = WebRequest.Create(url);
                    request.BeginGetResponse(new AsyncCallback(StringResponseCallback), request);

                    // Waits with no timeout. The callback always sets the event in its finally
                    // block, so this returns even on failure.
                    evt.WaitOne();
                    request = null;
                    CommonUtilities.TryFreeMemory();

                    return responseText;
                }
                catch (Exception)
                {
                    return null;
                }
                finally
                {
                    // The field is cleared after its value has been returned, so the response does
                    // not stay in memory.
                    responseText = null;
                }
            }
        }

        // Gets the bytes at the URL
        // blocking call which watis till a response is obtained
        // THIS IS CURENTLY NOT A PURE REST CALL (WHICH WOULD HAVE USED 'SYNCHRONOUS IO), THIS IS USING ASWYNCHRONOUS IO BUT BLOCKING 
        // Using asynchronous IO is mandatory as the Main thread cannot make a synchronous call
        public byte[] GetBytesFromURL(string url)
        {
            lock (this)
            {
                try
                {
                    evt.Reset();
                    responseBytes = null;

                    var request = WebRequest.Create(url);
                    // The phone buffers a response by default; here it has to be asked for.
                    ((HttpWebRequest)request).AllowReadStreamBuffering = true;
                    request.BeginGetResponse(new AsyncCallback(ByteResponseCallback), request);

                    evt.WaitOne();
                    request = null;
                    CommonUtilities.TryFreeMemory();

                    return responseBytes;
                }
                catch (Exception)
                {
                    return null;
                }
                finally
                {
                    responseBytes = null;
                }
            }
        }

        void StringResponseCallback(IAsyncResult callbackResult)
        {
            try
            {
                var req = (HttpWebRequest)callbackResult.AsyncState;

                var res = (HttpWebResponse)req.EndGetResponse(callbackResult);
                // A status other than OK closes the response and leaves the result null. The
                // finally block still signals the waiting thread.
                if (res.StatusCode != HttpStatusCode.OK)
                {
                    res.Close();
                    return;
                }

                using (var sr = new StreamReader(res.GetResponseStream()))
                {
                    responseText = sr.ReadToEnd();
                }

                res.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                evt.Set();
            }
        }

        void ByteResponseCallback(IAsyncResult callbackResult)
        {
            try
            {
                var req = (HttpWebRequest)callbackResult.AsyncState;

                var res = (HttpWebResponse)req.EndGetResponse(callbackResult);
                if (res.StatusCode != HttpStatusCode.OK)
                {
                    res.Close();
                    return;
                }

                using (var br = new BinaryReader(res.GetResponseStream()))
                {
                    // The length is taken from the stream and cast to int; the buffered response
                    // stream reports its length.
                    int length = (int)res.GetResponseStream().Length;
                    responseBytes = br.ReadBytes(length);
                }

                res.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                evt.Set();
            }
        }
    }
}
