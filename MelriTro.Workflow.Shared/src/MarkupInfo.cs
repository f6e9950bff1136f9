using System.Collections;

namespace MelriTro.Workflow.Shared
{
	/// <summary>
	/// Container class for the layout html and javascript that will build the end-user's UI
	/// </summary>
	public class MarkupInfo
	{
		private string html;
		private string javascript;
		private IList list;
		private bool challenge = false;
		/// <summary>
		/// Empty strings rather than null, so the Html and Javascript properties start non-null.
		/// List stays null and Challenge stays false.
		/// </summary>
		public MarkupInfo()
		{
			// Default Constructor
			html = "";
			javascript = "";
		}
		/// <summary>
		/// Construct all we need for the html layout.
		/// </summary>
		/// <param name="theHtml"></param>
		/// <param name="theJavascript"></param>
		public MarkupInfo(string theHtml, string theJavascript)
		{
			html = theHtml;
			javascript = theJavascript;
		}
		/// <summary>
		/// Construct all we need for the html layout.
		/// </summary>
		/// <param name="theHtml"></param>
		/// <param name="theJavascript"></param>
		public MarkupInfo(string theHtml, string theJavascript, bool theChallenge)
		{
			// List stays null with this overload.
			html = theHtml;
			javascript = theJavascript;
			challenge = theChallenge;
		}
		/// <summary>
		/// Construct all we need for the html layout.
		/// </summary>
		/// <param name="theHtml"></param>
		/// <param name="theJavascript"></param>
		public MarkupInfo(string theHtml, string theJavascript, IList theList)
		{
			// Challenge stays false with this overload.
			html = theHtml;
			javascript = theJavascript;
			list = theList;
		}
		/// <summary>
		/// Set or get the html
		/// </summary>
		public string Html
		{
			get { return html; }
			set { html = value; }
		}
		/// <summary>
		/// Set or get the javascript
		/// </summary>
		public string Javascript
		{
			get { return javascript; }
			set { javascript = value; }
		}
		/// <summary>
		/// Set or get the list
		/// </summary>
		public IList List
		{
			get { return list; }
			set { list = value; }
		}
		/// <summary>
		/// Set or get whether this template requires a challenge to render.
		/// </summary>
		public bool Challenge
		{
			get { return challenge; }
			set { challenge = value; }
		}
		/// <summary>
		/// Returns both html and javascript
		/// </summary>
		/// <returns></returns>
		public string GetAll()
		{
			// Joined with CRLF. Null parts concatenate as empty, so a blank markup still returns
			// "\r\n".
			return html + "\r\n" + javascript;
		}
	}
}
