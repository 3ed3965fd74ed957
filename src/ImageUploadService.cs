/*
 * Runs image uploads as an Android started service: OnStartCommand pulls form fields and a file
 * list from the start intent, shows a foreground notification and hands the work to a thread-pool
 * worker. The worker calls UploadFileToRemoteUrl for each file, which builds the whole multipart
 * body in memory, streams it through SendStream and parses the XML reply into a
 * FastpicResponseInfo. Progress is reported as broadcasts told apart by an "extraaction" extra, in
 * the order started, one progress message per chunk, finished, and then one result broadcast for
 * the batch. After the batch, NotificationProcessor posts a clickable summary notification
 * carrying the same result arrays, and the service stops itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Net;
using System.IO;
using System.Collections.Specialized;
using Android.Telephony;
using Android.Util;
using System.Threading;
using System.Xml;

namespace FPUploader
{
    /// <summary>
    /// Started-only service: OnBind returns null, so callers can start it with an intent but cannot
    /// bind to it.
    /// </summary>
    [Service]
    public class ImageUploadService : Service
    {
        /// <summary>
        /// Chunk size for writing the request body, 16384 bytes; it also sets the progress-bar
        /// scale, since one progress step is one chunk.
        /// </summary>
        const int BUFFER_SIZE = 16 * 1024;

        public override void OnCreate()
        {
            base.OnCreate ();
        }

        public override Android.OS.IBinder OnBind (Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Only an intent with the expected action string starts work; any other action, and a
        /// start whose extras hold no imageFileList, falls through to the StopSelf at the end. On
        /// the upload path the method returns right after queuing the worker, so the uploads run
        /// off the main thread.
        /// </summary>
        public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action.Equals ("obbetra.fastpicuploader.uploadimageservice")) {
                //Create notification
                long when = ( long ) ( DateTime.UtcNow.Subtract ( new DateTime ( 1970, 1, 1 ) ) ).TotalMilliseconds;
                // The time stamp is milliseconds since the Unix epoch in UTC, the unit a
                // notification's when value uses.
                var notification = new Notification (Resource.Drawable.icon, GetString(Resource.String.notificationFirstUpload), when);
                notification.Flags |= NotificationFlags.OngoingEvent | NotificationFlags.ForegroundService;

                var context = Application.Context;
                // CancelCurrent drops any earlier pending intent with request code 777 before
                // making this one, so tapping the foreground notification opens MainActivity with
                // no extras.
                var notificationIntent = PendingIntent.GetActivity ( context, 777, new Intent ( context, typeof ( MainActivity ) ), PendingIntentFlags.CancelCurrent );
                notification.SetLatestEventInfo ( context, "Fastpic.ru Uploader", GetString(Resource.String.notificationFirstUpload), notificationIntent );
                // The service becomes a foreground service for the length of the uploads; the
                // number 777 serves as both this notification's id and the pending intent's
                // request code.
                StartForeground ( 777, notification );

                //Get info from intent
                Bundle extrasBundle = intent.Extras;
                NameValueCollection nvcParams = new NameValueCollection();
                string[] filesList = null;
                // Extras whose key starts with "param" become form fields with that prefix cut
                // off, so "paramtitle" is sent as field "title"; the file paths come from the
                // "imageFileList" string array, and every other key is ignored.
                foreach (string key in extrasBundle.KeySet())
                {
                    if (key.StartsWith ("param")) {
                        nvcParams.Add ( key.Substring(5), extrasBundle.GetString ( key ) );
                    } else if (key.Equals ("imageFileList")) {
                        filesList = extrasBundle.GetStringArray ( key );
                    }
                }

                try
                {
                    //Upload
                    if (filesList != null) {

                        // One slot per path, indexed like filesList, so result i always belongs to
                        // file i; slots for empty paths keep the struct's default, whose fields
                        // are null rather than the empty strings UploadFileToRemoteUrl returns.
                        FastpicResponseInfo[] tempRInfo = new FastpicResponseInfo[filesList.Length];
                        // The lambda captures filesList, nvcParams, tempRInfo and startId; the
                        // uploads run one after another on a single pool thread, and all of them
                        // share nvcParams.
                        ThreadPool.QueueUserWorkItem ( (state) =>
                        {
                            for (int i = 0; i < filesList.Length; i++)
                            {
                                // Empty paths are skipped, so they get no progress broadcasts; the
                                // index i is still passed on, so the started broadcast names the
                                // file's position in the list.
                                if (filesList[i] != "")
                                {
                                    tempRInfo[i] = UploadFileToRemoteUrl ( filesList[i], nvcParams, i );
                                }
                            }

                            // The summary notification is posted once every upload in the batch
                            // has returned, and before the result broadcast.
                            NotificationProcessor(tempRInfo);

                            // The results are split into nine parallel string arrays, one per
                            // field, so the struct can travel as intent extras; entry i of every
                            // array comes from the same result.
                            string[] ImagePaths = new string[tempRInfo.Length];
                            string[] ImageIDs = new string[tempRInfo.Length];
                            string[] Sessions = new string[tempRInfo.Length];
                            string[] Statuses = new string[tempRInfo.Length];
                            string[] Errors = new string[tempRInfo.Length];
                            string[] ViewURLs = new string[tempRInfo.Length];
                            string[] ViewFullURLs = new string[tempRInfo.Length];
                            string[] ThumbPaths = new string[tempRInfo.Length];
                            string[] SessionURLs = new string[tempRInfo.Length];

                            for (int i = 0; i < tempRInfo.Length; i++)
                            {
                                ImagePaths[i] = tempRInfo[i].ImagePath;
                                ImageIDs[i] = tempRInfo[i].ImageID;
                                Sessions[i] = tempRInfo[i].Session;
                                Statuses[i] = tempRInfo[i].Status;
                                Errors[i] = tempRInfo[i].Error;
                                ViewURLs[i] = tempRInfo[i].ViewURL;
                                ViewFullURLs[i] = tempRInfo[i].ViewFullURL;
                                ThumbPaths[i] = tempRInfo[i].ThumbPath;
                                SessionURLs[i] = tempRInfo[i].SessionURL;
                            }
                            // The result broadcast uses the same extra names as
                            // NotificationProcessor's intent, with responseismulti set to true, so
                            // a receiver can read both the same way.
                            Intent fpIntent = new Intent ();
                            fpIntent.SetAction ( "obbetra.fastpicuploader.uploadservice" );
                            fpIntent.PutExtra ( "extraaction", "imageuploadresult" );
                            fpIntent.PutExtra ( "responseismulti", true );
                            fpIntent.PutExtra ( "responseinfoimagepaths", ImagePaths );
                            fpIntent.PutExtra ( "responseinfoimageids", ImageIDs );
                            fpIntent.PutExtra ( "responseinfosessions", Sessions );
                            fpIntent.PutExtra ( "responseinfostatuses", Statuses );
                            fpIntent.PutExtra ( "responseinfoerrors", Errors );
                            fpIntent.PutExtra ( "responseinfoviewurls", ViewURLs );
                            fpIntent.PutExtra ( "responseinfoviewfullurls", ViewFullURLs );
                            fpIntent.PutExtra ( "responseinfothumbpaths", ThumbPaths );
                            fpIntent.PutExtra ( "responseinfosessionurls", SessionURLs );
                            StopSelf ( startId );
                            Application.Context.SendBroadcast ( fpIntent );
                        } );
                        // The worker stops the service once its uploads are done, just before the
                        // result broadcast.
                        return base.OnStartCommand ( intent, flags, startId );
                    }

                }
                catch (Exception)
                {
                }

            }

            // Reached only when no upload was queued.
            StopSelf ();
            return base.OnStartCommand ( intent, flags, startId );
        }

        /// <summary>
        /// Uploads each file in turn through UploadFileToRemoteUrl and returns their results in the
        /// files' order.
        /// </summary>
        public static FastpicResponseInfo[] UploadFilesToRemoteUrl(string[] files, NameValueCollection nvc)
        {

            FastpicResponseInfo[] responseInfo = new FastpicResponseInfo[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                // The loop index becomes the image id, so the started broadcast for files[2]
                // reports currentimageid 2.
                responseInfo[i] = UploadFileToRemoteUrl ( files[i], nvc, i );
            }

            return responseInfo;
        }

        /// <summary>
        /// Uploads one file as a multipart POST and returns the parsed reply. The steps are
        /// creating the request, reading the file, opening the request stream, sending, reading the
        /// response and parsing the XML; a failure at any of them returns early with a localized
        /// message in Error. Before the XML step, the other fields are still empty strings. An
        /// empty path returns all-empty strings with no request or broadcast.
        /// </summary>
        public static FastpicResponseInfo UploadFileToRemoteUrl(string file, NameValueCollection nvc, int currentimageid)
        {
            FastpicResponseInfo responseInfo = new FastpicResponseInfo ("", "", "", "", "", "", "", "", "");

            if ( file == "" )
            {
                return responseInfo;
            }

            // The UPLOAD_URL environment variable, when present, overrides the built-in endpoint.
            string url = System.Environment.GetEnvironmentVariable ( "UPLOAD_URL" ) ?? "https://fastpic.ru/uploadmulti?api=1";
            // Set replaces any earlier value, so calling this for every file in a batch keeps a
            // single uploading field; it also changes the caller's collection.
            nvc.Set ( "uploading", "1" );

            // The boundary is a run of dashes plus the current tick count in hex, so it changes
            // with each call; the same string must appear in the Content-Type header and in every
            // delimiter written below.
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString ( "x" );

            // Expect100Continue is turned off both globally and on this request's service point,
            // so the body is sent right away without waiting for a 100 Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.CookieContainer cookies = new System.Net.CookieContainer () ;
            HttpWebRequest webRequest = null;
            try
            {
                webRequest = System.Net.WebRequest.CreateHttp ( url );
            }
            catch (Exception)
            {
                responseInfo.Error = Application.Context.GetString(Resource.String.errorInitialization);
                return responseInfo;
            }
            webRequest.Method = "POST";
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webRequest.KeepAlive = true;
            webRequest.UseDefaultCredentials = true;
            webRequest.ServicePoint.Expect100Continue = false;
            webRequest.Host = webRequest.Address.Host;
            webRequest.Referer = webRequest.Address.Host;
            // Timeout is in milliseconds, so 30 seconds, and it applies to GetRequestStream and
            // GetResponse.
            webRequest.Timeout = 30000;
            webRequest.Accept = "*/*";
            webRequest.UserAgent = "FastpicUploader";
            webRequest.AutomaticDecompression = DecompressionMethods.GZip;
            webRequest.AllowAutoRedirect = true;
            webRequest.MaximumAutomaticRedirections = 3;
            // This limit is in kilobytes, so a reply with more than 64 KB of headers fails.
            webRequest.MaximumResponseHeadersLength = 64;
            webRequest.CookieContainer = cookies;
            // With write buffering off, ContentLength must be set before GetRequestStream, which
            // is why the body is assembled in memory first to learn its length.
            webRequest.AllowWriteStreamBuffering = false;

            
            // The whole multipart body goes into this memory stream first; its final Length
            // becomes both ContentLength and the upload total.
            Stream imageStream = new MemoryStream();
            // Each delimiter is CRLF, two dashes, the boundary, CRLF, so the body starts with a
            // CRLF and each part's content ends right before the next delimiter.
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes ( "\r\n--" + boundary + "\r\n" );
            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

            // Every form field becomes a text part with no Content-Type, its name and value
            // encoded as UTF-8; this includes the uploading field set above.
            foreach (string key in nvc.Keys)
            {
                imageStream.Write ( boundarybytes, 0, boundarybytes.Length );
                string formitem = string.Format ( formdataTemplate, key, nvc[key] );
                byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes ( formitem );
                imageStream.Write ( formitembytes, 0, formitembytes.Length );
            }

            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            string tempImageStr = "";
            string fileKey = "";
            string fileValue = "";
            string contType = "";

            imageStream.Write ( boundarybytes, 0, boundarybytes.Length );

            // The file part is always named file2 and labelled image/jpeg, whatever the file
            // holds, and its filename is the full local path as given.
            fileKey = "file2";
            fileValue = file;
            contType = "image/jpeg";

            tempImageStr = string.Format ( headerTemplate ,fileKey, fileValue, contType );
            byte[] tempImageStrBytes = System.Text.Encoding.UTF8.GetBytes ( tempImageStr );
            imageStream.Write ( tempImageStrBytes, 0, tempImageStrBytes.Length );

            FileStream fileStream = null;
            try
            {
                // File bytes are copied in 1 KB reads until Read returns 0; a file that cannot be
                // opened or read ends the upload with the open-file error before the request
                // stream is opened.
                fileStream = new FileStream (file, FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[1024];
                int bytesRead = 0;
                while ( ( bytesRead = fileStream.Read ( buffer, 0, buffer.Length ) ) != 0 )
                {
                    imageStream.Write ( buffer, 0, bytesRead );
                }
                if ( fileStream != null )
                    fileStream.Close ();
            }
            catch (Exception)
            {
                if ( fileStream != null )
                    fileStream.Close ();
                responseInfo.Error = Application.Context.GetString(Resource.String.errorOpenFile);
                return responseInfo;
            }

            //trailer
            byte[] trailer = System.Text.Encoding.ASCII.GetBytes ( "\r\n--" + boundary + "--\r\n" );
            // The closing delimiter adds two dashes after the boundary, which marks the end of the
            // multipart body.
            imageStream.Write ( trailer, 0, trailer.Length );

            webRequest.ContentLength = imageStream.Length;
            imageStream.Position = 0;
            long imageLengthToSend = imageStream.Length;
            // This is the number of chunks SendStream will write, rounded up: a 40000-byte body
            // gives 40000 / 16384 = 2.44, so 3 steps.
            int maxProgressBarValue = (int)Math.Ceiling( imageLengthToSend / (double)BUFFER_SIZE );

            Stream requestStream = null;
            try
            {
                // A failure here reuses the same initialization error as a failure to create the
                // request.
                requestStream = webRequest.GetRequestStream ();
            }
            catch (Exception)
            {
                responseInfo.Error = Application.Context.GetString(Resource.String.errorInitialization);
                return responseInfo;
            }

            // The started broadcast goes out only after the body is built and the stream is open,
            // carrying the step count, the list position and the byte total for the receiver's
            // progress bar.
            Intent fpIntent = new Intent ();
            fpIntent.SetAction ( "obbetra.fastpicuploader.uploadservice" );
            fpIntent.PutExtra ( "extraaction", "imageuploadstarted" );
            fpIntent.PutExtra ( "progressbarmaxvalue", maxProgressBarValue );
            fpIntent.PutExtra ( "currentimageid", currentimageid );
            fpIntent.PutExtra ( "bytestosend", imageLengthToSend );
            Application.Context.SendBroadcast ( fpIntent );
            try
            {
                SendStream ( requestStream, imageStream, imageLengthToSend );
            }
            catch (Exception)
            {
                responseInfo.Error = Application.Context.GetString(Resource.String.errorSendRequest);
                return responseInfo;
            }

            // Closing the request stream ends the body; GetResponse below then waits for the
            // server's reply.
            imageStream.Close ();
            requestStream.Close ();

            string responseString = "";
            // The finished broadcast means the bytes were sent, not that the server accepted them;
            // the reply is read after it.
            fpIntent = new Intent ();
            fpIntent.SetAction ( "obbetra.fastpicuploader.uploadservice" );
            fpIntent.PutExtra ( "extraaction", "imageuploadfinished" );
            Application.Context.SendBroadcast ( fpIntent );
            try
            {
                // The whole reply is read as text, gzip-decoded by AutomaticDecompression if the
                // server compressed it, and any failure in getting or reading it returns the
                // response error.
                System.Net.WebResponse webResponse = webRequest.GetResponse ();
                StreamReader responseStreamReader = new StreamReader ( webResponse.GetResponseStream () );
                responseString = responseStreamReader.ReadToEnd ();
                responseStreamReader.Close ();
                webResponse.Close ();
            }
            catch (Exception)
            {
                responseInfo.Error = Application.Context.GetString(Resource.String.errorGetResponse);
                return responseInfo;
            }
            webRequest = null;

            XmlReader responseXMLReader = XmlReader.Create ( new StringReader ( responseString ) );

            string newTagName = "";
            string newTagText = "";

            try
            {
                // MoveToContent skips the XML declaration and stops on the root element; the
                // loop's first Read then steps past it, so the root's own name never reaches the
                // switch.
                responseXMLReader.MoveToContent ();
                while (responseXMLReader.Read ()) 
                {
                    if (responseXMLReader.NodeType == XmlNodeType.Element) {
                        newTagName = responseXMLReader.Name;
                        // ReadString takes the element's text content and moves the reader on, so
                        // each matched tag's text is read once.
                        newTagText = responseXMLReader.ReadString ();

                        // Only these nine names are copied into the result; other tags are
                        // skipped, and a repeated tag keeps its last value. An error tag fills
                        // Error even though no exception occurred.
                        switch (newTagName)
                        {
                            case "imagepath":
                                responseInfo.ImagePath = newTagText;
                                break;
                            case "imageid":
                                responseInfo.ImageID = newTagText;
                                break;
                            case "session":
                                responseInfo.Session = newTagText;
                                break;
                            case "status":
                                responseInfo.Status = newTagText;
                                break;
                            case "error":
                                responseInfo.Error = newTagText;
                                break;
                            case "viewurl":
                                responseInfo.ViewURL = newTagText;
                                break;
                            case "viewfullurl":
                                responseInfo.ViewFullURL = newTagText;
                                break;
                            case "thumbpath":
                                responseInfo.ThumbPath = newTagText;
                                break;
                            case "sessionurl":
                                responseInfo.SessionURL = newTagText;
                                break;
                        }
                    }
                }
                if ( responseXMLReader != null )
                    responseXMLReader.Close ();
            }
            catch (Exception)
            {
                // Malformed XML puts a fixed text in Status and sets the read-XML error; fields
                // copied before the bad node stay in the result.
                responseInfo.Status = "XMLReadException";
                responseInfo.Error = Application.Context.GetString(Resource.String.errorReadXML);
                return responseInfo;
            }
            return responseInfo;
        }

        /// <summary>
        /// Writes the in-memory body to the request in BUFFER_SIZE chunks and broadcasts one
        /// progress message per chunk. sendRestLength counts down what is left, while
        /// tempRestLength keeps the total, so their difference is the number of bytes sent so far.
        /// </summary>
        public static void SendStream ( Stream requestStream, Stream imageStream, long sendRestLength )
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            int bytesOne = 0;
            int packagesSend = 0;
            long tempRestLength = sendRestLength;
            // Rewinds the source so the copy starts at the first byte, wherever the caller left
            // the position.
            imageStream.Position = 0;

            while (sendRestLength > 0)
            {
                // Full chunks are sent until the last one, which takes the remainder: 40000 bytes
                // go as 16384, 16384 and 7232.
                if (sendRestLength > BUFFER_SIZE) {
                    bytesOne = buffer.Length;
                } else {
                    bytesOne = (int)sendRestLength;
                }
                sendRestLength -= bytesOne;

                imageStream.Read ( buffer, 0, bytesOne );
                requestStream.Write ( buffer, 0, bytesOne );
                // packagesSend is the 1-based chunk count sent as the progress value, so on the
                // final chunk it reaches the progressbarmaxvalue from the started broadcast.
                packagesSend++;

                Intent fpIntent = new Intent ();
                fpIntent.SetAction ( "obbetra.fastpicuploader.uploadservice" );
                fpIntent.PutExtra ( "extraaction", "imageuploadprogress" );
                fpIntent.PutExtra ( "progresscurrentvalue", packagesSend );
                // The label shows the kilobytes sent so far, rounded to two places: for the chunks
                // above it reads 16, 32 and 39.06 KB.
                fpIntent.PutExtra ( "progressbartext", Application.Context.GetString(Resource.String.sendChunkText) + ": " + Math.Round((tempRestLength - sendRestLength) / 1024.0 , 2) + "KB");
                Application.Context.SendBroadcast ( fpIntent );
            }
        }

        /// <summary>
        /// Posts the end-of-batch notification; tapping it opens MainActivity with every result as
        /// nine parallel string arrays, under the same extra names the result broadcast uses.
        /// </summary>
        private void NotificationProcessor(FastpicResponseInfo[] responseInfo)
        {
            //create intent CLASS staff
            long when = ( long ) ( DateTime.UtcNow.Subtract ( new DateTime ( 1970, 1, 1 ) ) ).TotalMilliseconds;
            var notification = new Notification (Resource.Drawable.icon, GetString(Resource.String.notificationFirstStop), when);
            // Assigning AutoCancel replaces all other flags, so this notification is dismissed on
            // tap and is not ongoing like the foreground one.
            notification.Flags = NotificationFlags.AutoCancel;

            var context = Application.Context;
            var notificationIntent = new Intent ( context, typeof ( MainActivity ) );
            // This action sets the intent apart from the plain MainActivity intent that the
            // foreground notification opens.
            notificationIntent.SetAction ( "obbetra.fastpicuploader.uploadservice.imageuploadresult" );
            //putextra
            string[] ImagePaths = new string[responseInfo.Length];
            string[] ImageIDs = new string[responseInfo.Length];
            string[] Sessions = new string[responseInfo.Length];
            string[] Statuses = new string[responseInfo.Length];
            string[] Errors = new string[responseInfo.Length];
            string[] ViewURLs = new string[responseInfo.Length];
            string[] ViewFullURLs = new string[responseInfo.Length];
            string[] ThumbPaths = new string[responseInfo.Length];
            string[] SessionURLs = new string[responseInfo.Length];

            for (int i = 0; i < responseInfo.Length; i++)
            {
                ImagePaths[i] = responseInfo[i].ImagePath;
                ImageIDs[i] = responseInfo[i].ImageID;
                Sessions[i] = responseInfo[i].Session;
                Statuses[i] = responseInfo[i].Status;
                Errors[i] = responseInfo[i].Error;
                ViewURLs[i] = responseInfo[i].ViewURL;
                ViewFullURLs[i] = responseInfo[i].ViewFullURL;
                ThumbPaths[i] = responseInfo[i].ThumbPath;
                SessionURLs[i] = responseInfo[i].SessionURL;
            }

            notificationIntent.PutExtra ( "extraaction", "imageuploadresult" );
            notificationIntent.PutExtra ( "responseismulti", true );
            notificationIntent.PutExtra ( "responseinfoimagepaths", ImagePaths );
            notificationIntent.PutExtra ( "responseinfoimageids", ImageIDs );
            notificationIntent.PutExtra ( "responseinfosessions", Sessions );
            notificationIntent.PutExtra ( "responseinfostatuses", Statuses );
            notificationIntent.PutExtra ( "responseinfoerrors", Errors );
            notificationIntent.PutExtra ( "responseinfoviewurls", ViewURLs );
            notificationIntent.PutExtra ( "responseinfoviewfullurls", ViewFullURLs );
            notificationIntent.PutExtra ( "responseinfothumbpaths", ThumbPaths );
            notificationIntent.PutExtra ( "responseinfosessionurls", SessionURLs );

            // CancelCurrent on the notification-click request code makes a newer batch replace the
            // extras of an older one.
            var pendingIntent = PendingIntent.GetActivity ( context, MainActivity.REQCODE_NOTIFICATIONCLICK, notificationIntent, PendingIntentFlags.CancelCurrent );
            // The count in the text is the array length, which includes entries for empty paths
            // that were never uploaded.
            notification.SetLatestEventInfo ( context, "Fastpic.ru Uploader", GetString(Resource.String.notificationFirstStop) + " - " + responseInfo.Length, pendingIntent );
            NotificationManager notificationManager = NotificationManager.FromContext ( context );
            // A fixed tag and id mean each new batch replaces the previous summary instead of
            // adding another one.
            notificationManager.Notify ( "multiupload", 1, notification );
        }

        /// <summary>
        /// Posts a result notification for one image, carrying its result as single-value extras
        /// with singular names and no extraaction or responseismulti extra.
        /// </summary>
        private void NotificationProcessor ( int ID, FastpicResponseInfo responseInfo )
        {
            //create intent CLASS staff
            long when = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds;
            var notification = new Notification(Resource.Drawable.icon, GetString(Resource.String.notificationFirstStop), when);
            notification.Flags = NotificationFlags.AutoCancel;

            var context = Application.Context;
            Intent notificationIntent = new Intent(context, typeof(MainActivity));
            notificationIntent.SetAction ( "obbetra.fastpicuploader.uploadservice.imageuploadresult" );
            //putextra
            notificationIntent.PutExtra ( "responseinfoimagepath", responseInfo.ImagePath );
            notificationIntent.PutExtra ( "responseinfoimageid", responseInfo.ImageID );
            notificationIntent.PutExtra ( "responseinfosession", responseInfo.Session );
            notificationIntent.PutExtra ( "responseinfostatus", responseInfo.Status );
            notificationIntent.PutExtra ( "responseinfoerror", responseInfo.Error );
            notificationIntent.PutExtra ( "responseinfoviewurl", responseInfo.ViewURL );
            notificationIntent.PutExtra ( "responseinfoviewfullurl", responseInfo.ViewFullURL );
            notificationIntent.PutExtra ( "responseinfothumbpath", responseInfo.ThumbPath );
            notificationIntent.PutExtra ( "responseinfosessionurl", responseInfo.SessionURL );

            // The notification-click request code plus ID gives each image its own pending intent.
            // OneShot lets it fire once.
            var pendingIntent = PendingIntent.GetActivity(context, MainActivity.REQCODE_NOTIFICATIONCLICK + ID , notificationIntent, PendingIntentFlags.OneShot);
            // ID is zero-based, so the first image is titled #1; the body text is the image id
            // from the reply.
            notification.SetLatestEventInfo ( context, "Fastpic.ru #" + ( ID + 1 ), responseInfo.ImageID, pendingIntent );
            NotificationManager notificationManager = NotificationManager.FromContext ( context );
            // Tag and id together identify the notification: the same pair replaces an earlier
            // one, while a different ImageID or position adds a new one.
            notificationManager.Notify ( responseInfo.ImageID, ID, notification );
        }
    }
}
