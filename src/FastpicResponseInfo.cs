/*
 * Holds one upload result as nine string fields, filled from the server's XML reply, and gives
 * them back either as an ordered array or as one line of text.
 */
namespace FPUploader {
    public struct FastpicResponseInfo {
		#region Instance Variables
		public string ImagePath;
		public string ImageID;
		public string Session;
		public string Status;
		public string Error;
		public string ViewURL;
		public string ViewFullURL;
		public string ThumbPath;
		public string SessionURL;
		#endregion
		#region Instance Methods
		/// <summary>
		/// Returns the fields in constructor order, so index 0 is ImagePath and index 8 is
		/// SessionURL.
		/// </summary>
		public string[] ToArray ()
		{
			return new string[] {
				ImagePath,
				ImageID,
				Session,
				Status,
				Error,
				ViewURL,
				ViewFullURL,
				ThumbPath,
				SessionURL
			};
		}
		public override string ToString ()
		{
			string template = "ImagePath {0}; ImageID {1}; Session {2}; Status {3}; Error {4}; ViewURL {5}; ViewFullURL {6}; ThumbPath {7}; SessionURL {8}";
			// The string array passes as the params object array, one argument per placeholder {0}
			// to {8}; null fields print as empty text.
			object[] args = new string[] {
				ImagePath,
				ImageID,
				Session,
				Status,
				Error,
				ViewURL,
				ViewFullURL,
				ThumbPath,
				SessionURL
			};
			return string.Format(template, args);
		}
		#endregion
		#region Constructors
		public FastpicResponseInfo (string imagePath, string imageID, string session, string status, string error, string viewurl, string viewfullurl, string thumbpath, string sessionurl)
		{
			this.ImagePath = imagePath;
			this.ImageID = imageID;
			this.Session = session;
			this.Status = status;
			this.Error = error;
			this.ViewURL = viewurl;
			this.ViewFullURL = viewfullurl;
			this.ThumbPath = thumbpath;
			this.SessionURL = sessionurl;
		}
		#endregion
	}
}
