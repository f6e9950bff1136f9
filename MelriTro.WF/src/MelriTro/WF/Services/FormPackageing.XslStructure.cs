/*
 * Rewrites one form view's XSL stylesheet so the tablet UI can render it, and records which of the
 * form's fields that view depends on. ProcessXslStructure first copies manifest sections into a
 * text header and edits the XSL as an XML document. It then works on the serialized text: it
 * injects a formatting script, writes the body and styles to the view's files, and replaces
 * form-specific function calls. Dependent fields are cached per view name in
 * theViewToDependentFields, while theManifestFields is shared across views so the manifest is
 * scanned once. It reads the elements, elementTypes and nonBlankFields members and sets
 * currencyInfo and dependentFields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;

using MelriTro.SharedInfra.IServices;
using MelriTro.WF.Common;

using IO = System.IO;

namespace MelriTro.WF.Services
{
    /// <summary>
    /// A service to package composer forms for push to tablet-based Start and Complete.  The service also extracts the composer form contents to a working directory where the server-side component of the Start and Complete UI can access these contents.
    /// </summary>
    internal partial class FormPackageing : IFormPackageing
    {
        #region unchanged things from ServerComponent

        /// <summary>
        /// theMsxmlVersion picks the date rewrite: format-date for the MSXML6 constant, the
        /// injected script for the MSXML3 one. Together with theView it also picks the output file
        /// name. theXslContents is the stylesheet text and theManifest supplies the header.
        /// theViewToDependentFields and theManifestFields are tables owned by the caller that
        /// persist across views. Everything after the DOM edits runs only when the text holds
        /// '&lt;html', an '&lt;xsl:template' start tag and the '&gt;' that closes it; otherwise no
        /// file is written and theView is not updated.
        /// </summary>
        private void ProcessXslStructure(int theMsxmlVersion, string theXslContents, FormView theView, XmlDocument theManifest, Hashtable theViewToDependentFields, Hashtable theManifestFields)
        {
            DateTime start = System.DateTime.Now;

            //
            // Search through this stuff:
            // <!--
            // Manifest Main DataFormWebPart - Manifest 1705118214
            // -->
            // <sch:xslStuff xmlns:sch="http://schemas.microsoft.com/sharepoint/" xmlns="http://schemas.microsoft.com/sharepoint/">
            // <xsf:windowSize w="1038" h="722" />
            // <xsf:customValidation>
            // <![CDATA[
            // if (Total_Margin) ((Total_Margin != 0.00))
            // if Not (((Total_Margin &gt;= -999999999999.99))) and Not (((Total_Margin &lt;= 999999999999.99))) Must be between -999999999999.99 and 999999999999.99 Must be a number with no more than 2 decimal positions Must be a valid currency value (example: ####.##) Alert Error dvt_main 
            // ]]>
            // </xsf:customValidation>
            //     <xsf:domEventHandlers>
            // <xsf:domEventHandler event="onload" scriptFormat="JavaScript">
            // <![CDATA[
            //      
            //
            //           var __sOutputError = "Script-handler Error: ";
            //      
            //
            //      
            //
            //      
            //
            //
            //           function __fnEvalBoolean(sExpression)
            //           {
            //           return !!function(){return eval("(" + sExpression + ")")}.call(XDocument.DOM);
            //           }
            //
            //      
            //
            //      
            //
            //
            //           function __fnEvalInt(sExpression)
            //           {
            //           var theExp = "(" + sExpression + ")";
            //           var theResult = XDocument.CreateException(-2146823282);
            //
            //           theResult = function(){return eval(theExp)}.call(XDocument.DOM);
            //           if(typeof(theResult) == "number")
            //           {
            //           return theResult;
            //           }
            //           throw theResult;
            //           }
            //
            //      
            //
            //
            //           var __oEvent = XDocument.DOM.getEventObject();
            //
            // if (document.getElementById('Total_Margin').disabled == false)
            // {
            // document.getElementById('Total_Margin').disabled = true;
            // }else
            // {
            // document.getElementById('Total_Margin').disabled = false;
            // }
            // ]]>
            // </xsf:domEventHandler>
            // </xsf:domEventHandlers>
            // <xsf:ruleSets>
            // <xsf:ruleSet scope="field">
            // <xsf:rule expressionBased="yes" condition="(preceding-sibling::*[2]) = &quot;Edge&quot;">
            // <![CDATA[
            // xsf:setProperty('Region', 'State')
            // ]]>
            // </xsf:rule>
            // <xsf:rule expressionBased="yes" condition="(preceding-sibling::*[2]) = &quot;Ocean&quot;">
            // <![CDATA[
            // xsf:setProperty('Region', 'State')
            // ]]>
            // </xsf:rule>
            // <xsf:rule expressionBased="yes" condition="(preceding-sibling::*[2]) = &quot;Plains&quot;">
            // <![CDATA[
            // xsf:setProperty('Region', 'Select State')
            // ]]>
            // </xsf:rule>
            // <xsf:rule expressionBased="yes" condition="(preceding-sibling::*[1]) = &quot;Draper&quot;">
            // <![CDATA[
            // xsf:setProperty('City', 'Down the street')
            // ]]>
            // </xsf:rule>
            // <xsf:rule expressionBased="yes" condition="(preceding-sibling::*[1]) = &quot;Kent&quot;">
            // <![CDATA[
            // xsf:setProperty('City', 'Down the street')
            // ]]>
            // </xsf:rule>
            // <xsf:rule expressionBased="yes" condition="(preceding-sibling::*[1]) = &quot;South Ogden&quot;">
            // <![CDATA[
            // xsf:setProperty('City', 'Select City')
            // ]]>
            // </xsf:rule>
            // </xsf:ruleSet>
            // </xsf:ruleSets>
            // <xsf:visibilityRules>
            // </xsf:visibilityRules>
            // <xsf:calculations>
            // </xsf:calculations>
            // </sch:xslStuff>
            //
            string theHeader = "";
            // Namespace manager for the manifest queries below. The xsf prefix in each
            // SelectSingleNode has to resolve through it, because an undeclared prefix makes the
            // XPath query throw.
            XmlNamespaceManager xmlNamespaceManager = MelriTro.SharedInfra.Services.Utils.LoadXmlNamespace(theManifest);

            /**
             * Extract calculations from the Manifest and add it to the js header.
             */
            XmlNode calcExpressions = theManifest.SelectSingleNode("//xsf:calculations", xmlNamespaceManager);
            // Each section that exists is serialized and appended with a trailing CRLF, in the
            // order calculations, rule sets, event handlers, custom validation. A missing section
            // adds nothing, so the header can end up empty. SelectSingleNode with '//' takes only
            // the first matching element anywhere in the manifest. The header is not emitted into
            // the XSL; its only use in this method is the scan for field references near the end.
            if (calcExpressions != null)
            {
                theHeader += MelriTro.SharedInfra.Services.Utils.GetString(calcExpressions) + "\r\n";
            }

            XmlNode rulesetXml = theManifest.SelectSingleNode("//xsf:ruleSets", xmlNamespaceManager);
            if (rulesetXml != null)
            {
                theHeader += MelriTro.SharedInfra.Services.Utils.GetString(rulesetXml) + "\r\n";
            }

            XmlNode onLoadJS = theManifest.SelectSingleNode("//xsf:domEventHandlers", xmlNamespaceManager);
            if (onLoadJS != null)
            {
                theHeader += MelriTro.SharedInfra.Services.Utils.GetString(onLoadJS) + "\r\n";
            }

            XmlNode customValidations = theManifest.SelectSingleNode("//xsf:customValidation", xmlNamespaceManager);
            if (customValidations != null)
            {
                theHeader += MelriTro.SharedInfra.Services.Utils.GetString(customValidations) + "\r\n";
            }

            /**
             * Modify the HTML prified with XSLT so that it looks better in the tablet app.
             * For example, dates can render like 8/16/2016 12:00:00 AM which is bad because the wrapping spreads the date over several lines.
             */
            var doc = new XmlDocument();
            // The XSL must be well-formed XML at this point. LoadXml throws XmlException
            // otherwise, and the method stops before any file is written.
            doc.LoadXml(theXslContents);
            // A second namespace manager, built from the stylesheet itself. The dropdown query
            // below uses the xd prefix, which has to be registered here or SelectNodes throws.
            XmlNamespaceManager xmlNamespaceManager2 = MelriTro.SharedInfra.Services.Utils.LoadXmlNamespace(doc);

            // Unprefixed names in XPath 1.0 match only elements in no namespace, so these queries
            // see the literal HTML elements of the output template.
            XmlNodeList divs = doc.SelectNodes("//div", xmlNamespaceManager2);
            foreach (XmlNode div in divs)
            {
                // Only divs without an id get one; existing ids are kept. ToString("N") gives 32
                // hex digits with no hyphens. The value is fresh for each div and for each run, so
                // generated ids differ every time the package is built.
                if (div.Attributes["id"] == null)
                {
                    var atr = doc.CreateAttribute("id");
                    atr.Value = Guid.NewGuid().ToString("N");
                    div.Attributes.Append(atr);
                }
            }

            //            < span class="xdHyperlink">
            //                <a href = ...
            //</ span>
            divs = doc.SelectNodes("//span[@class='xdHyperlink']", xmlNamespaceManager2);
            // The same variable now holds the span list. For each hyperlink span only its first
            // direct child a is considered; anchors nested deeper are left untouched.
            foreach (XmlNode hlSpan in divs)
            {
                XmlNode anchor = hlSpan.SelectSingleNode("a", xmlNamespaceManager2);
                if (anchor != null)
                {
                    // target and rel are added together, and only when no target exists. An anchor
                    // that already sets target keeps its own value and gets no rel.
                    if (anchor.Attributes["target"] == null)
                    {
                        var atr = doc.CreateAttribute("target");
                        atr.Value = "_blank";
                        anchor.Attributes.Append(atr);

                        atr = doc.CreateAttribute("rel");
                        atr.Value = "noopener noreferrer";
                        anchor.Attributes.Append(atr);
                    }
                }
            }

            // Anchors placed directly inside rich text boxes get the same treatment: they open in
            // a new tab with opener and referrer withheld, unless a target is already set.
            divs = doc.SelectNodes("//span[@class='xdRichTextBox']", xmlNamespaceManager2);
            foreach (XmlNode hlSpan in divs)
            {
                XmlNode anchor = hlSpan.SelectSingleNode("a", xmlNamespaceManager2);
                if (anchor != null)
                {
                    if (anchor.Attributes["target"] == null)
                    {
                        var atr = doc.CreateAttribute("target");
                        atr.Value = "_blank";
                        anchor.Attributes.Append(atr);

                        atr = doc.CreateAttribute("rel");
                        atr.Value = "noopener noreferrer";
                        anchor.Attributes.Append(atr);
                    }
                }
            }

            // Make select inputs not clear to mouse over tooltips of native control.
            divs = doc.SelectNodes("//select[@xd:xctname='dropdown']", xmlNamespaceManager2);
            // Every dropdown select gets both handlers unconditionally.
            // XmlAttributeCollection.Append first removes an existing attribute of the same name,
            // so any handlers the form already had on these events are replaced. The two
            // JavaScript functions are not part of the script injected below and must exist in the
            // page that shows the rendered view.
            foreach (XmlNode control in divs)
            {
                var atr = doc.CreateAttribute("onmouseover");
                atr.Value = "javascript:SVFormShowSelectTooltip(this)";
                control.Attributes.Append(atr);

                atr = doc.CreateAttribute("onmouseout");
                atr.Value = "javascript:SVFormHideTooltip()";
                control.Attributes.Append(atr);
            }

            // From here on the stylesheet is handled as text. The XmlDocument edits above survive
            // only through this serialization.
            theXslContents = MelriTro.SharedInfra.Services.Utils.GetString(doc);
            // Declares the zenteVexFormatting prefix on the root element so that the injected
            // script's implements-prefix and the later zenteVexFormatting calls resolve. The match
            // needs the exact text '<xsl:stylesheet ' with one trailing space; any other spelling
            // leaves the prefix undeclared.
            theXslContents = theXslContents.Replace("<xsl:stylesheet ", "<xsl:stylesheet xmlns:zenteVexFormatting=\"http://www.zentevex.com/formatting\" ");

            // The script block and decimal formats go right after the first '>' that follows the
            // first 'xsl:output' text, that is, after the output element, which keeps them at the
            // top level of the stylesheet. If either search fails, nothing is injected. The
            // zenteVexFormatting functions and the 'european' and 'French' formats used further
            // down would then not be defined.
            int start2 = theXslContents.IndexOf("xsl:output");
            if (start2 != -1)
            {
                start2 = theXslContents.IndexOf(">", start2);
                // The injected msxsl:script defines formatString(nodes, type, format). It reads
                // the first node's text and parses it with SVParseDate, trying month-first layouts
                // before day-first ones. It then formats the date with formatDate, using a pattern
                // built from the dateFormat: and timeFormat: options; for example,
                // 'dateFormat:Short Date;' gives 'M/d/yyyy'. An unparseable value yields an empty
                // string. The two decimal-format declarations define 'european' (',' decimal, '.'
                // grouping) and 'French' (',' decimal, no-break space grouping). The msxsl prefix
                // must already be declared in the stylesheet.
                if (start2 != -1)
                {


                    // start
                    theXslContents = theXslContents.Substring(0, start2 + 1) +
                        @"
 <msxsl:script language=""javascript"" implements-prefix=""zenteVexFormatting""><![CDATA[

// HISTORY
// ------------------------------------------------------------------
// May 17, 2003: Fixed bug in parseDate() for dates <1970
// March 11, 2003: Added parseDate() function
// March 11, 2003: Added ""NNN"" formatting option. Doesn't match up
//                 perfectly with SimpleDateFormat formats, but 
//                 backwards-compatability was required.

// ------------------------------------------------------------------
// These functions use the same 'format' strings as the 
// java.text.SimpleDateFormat class, with minor exceptions.
// The format string consists of the following abbreviations:
// 
// Field        | Full Form          | Short Form
// -------------+--------------------+-----------------------
// Year         | yyyy (4 digits)    | yy (2 digits), y (2 or 4 digits)
// Month        | MMM (name or abbr.)| MM (2 digits), M (1 or 2 digits)
//              | NNN (abbr.)        |
// Day of Month | dd (2 digits)      | d (1 or 2 digits)
// Day of Week  | EE (name)          | E (abbr)
// Hour (1-12)  | hh (2 digits)      | h (1 or 2 digits)
// Hour (0-23)  | HH (2 digits)      | H (1 or 2 digits)
// Hour (0-11)  | KK (2 digits)      | K (1 or 2 digits)
// Hour (1-24)  | kk (2 digits)      | k (1 or 2 digits)
// Minute       | mm (2 digits)      | m (1 or 2 digits)
// Second       | ss (2 digits)      | s (1 or 2 digits)
// AM/PM        | a                  |
//
// NOTE THE DIFFERENCE BETWEEN MM and mm! Month=MM, not mm!
// Examples:
//  ""MMM d, y"" matches: January 01, 2000
//                      Dec 1, 1900
//                      Nov 20, 00
//  ""M/d/yy""   matches: 01/20/00
//                      9/2/00
//  ""MMM dd, yyyy hh:mm:ssa"" matches: ""January 01, 2000 12:30:45AM""
// ------------------------------------------------------------------

var MONTH_NAMES=new Array('January','February','March','April','May','June','July','August','September','October','November','December','Jan','Feb','Mar','Apr','May','Jun','Jul','Aug','Sep','Oct','Nov','Dec');
var DAY_NAMES=new Array('Sunday','Monday','Tuesday','Wednesday','Thursday','Friday','Saturday','Sun','Mon','Tue','Wed','Thu','Fri','Sat');
function LZ(x) {return(x<0||x>9?"""":""0"")+x}

// ------------------------------------------------------------------
// isDate ( date_string, format_string )
// Returns true if date string matches format of format string and
// is a valid date. Else returns false.
// It is recommended that you trim whitespace around the value before
// passing it to this function, as whitespace is NOT ignored!
// ------------------------------------------------------------------
function isDate(val,format) {
	var date=getDateFromFormat(val,format);
	if (date==0) { return false; }
	return true;
	}

// -------------------------------------------------------------------
// compareDates(date1,date1format,date2,date2format)
//   Compare two date strings to see which is greater.
//   Returns:
//   1 if date1 is greater than date2
//   0 if date2 is greater than date1 of if they are the same
//  -1 if either of the dates is in an invalid format
// -------------------------------------------------------------------
function compareDates(date1,dateformat1,date2,dateformat2) {
	var d1=getDateFromFormat(date1,dateformat1);
	var d2=getDateFromFormat(date2,dateformat2);
	if (d1==0 || d2==0) {
		return -1;
		}
	else if (d1 > d2) {
		return 1;
		}
	return 0;
	}

// ------------------------------------------------------------------
// formatDate (date_object, format)
// Returns a date in the output format specified.
// The format string uses the same abbreviations as in getDateFromFormat()
// ------------------------------------------------------------------
function formatDate(date,format) {
	format=format+"""";
	var result="""";
	var i_format=0;
	var c="""";
	var token="""";
	var y=date.getYear()+"""";
	var M=date.getMonth()+1;
	var d=date.getDate();
	var E=date.getDay();
	var H=date.getHours();
	var m=date.getMinutes();
	var s=date.getSeconds();
	var yyyy,yy,MMM,MM,dd,hh,h,mm,ss,ampm,HH,H,KK,K,kk,k;
	// Convert real date parts into formatted versions
	var value=new Object();
	if (y.length < 4) {y=""""+(y-0+1900);}
	value[""y""]=""""+y;
	value[""yyyy""]=y;
	value[""yy""]=y.substring(2,4);
	value[""M""]=M;
	value[""MM""]=LZ(M);
	value[""MMM""]=MONTH_NAMES[M-1];
	value[""NNN""]=MONTH_NAMES[M+11];
	value[""d""]=d;
	value[""dd""]=LZ(d);
	value[""E""]=DAY_NAMES[E+7];
	value[""EE""]=DAY_NAMES[E];
	value[""H""]=H;
	value[""HH""]=LZ(H);
	if (H==0){value[""h""]=12;}
	else if (H>12){value[""h""]=H-12;}
	else {value[""h""]=H;}
	value[""hh""]=LZ(value[""h""]);
	if (H>11){value[""K""]=H-12;} else {value[""K""]=H;}
	value[""k""]=H+1;
	value[""KK""]=LZ(value[""K""]);
	value[""kk""]=LZ(value[""k""]);
	if (H > 11) { value[""a""]=""PM""; }
	else { value[""a""]=""AM""; }
	value[""tt""] = value[""a""];
	value[""m""]=m;
	value[""mm""]=LZ(m);
	value[""s""]=s;
	value[""ss""]=LZ(s);
	while (i_format < format.length) {
		c=format.charAt(i_format);
		token="""";
		while ((format.charAt(i_format)==c) && (i_format < format.length)) {
			token += format.charAt(i_format++);
			}
		if (value[token] != null) { result=result + value[token]; }
		else { result=result + token; }
		}
	return result;
	}
	
// ------------------------------------------------------------------
// Utility functions for parsing in getDateFromFormat()
// ------------------------------------------------------------------
function _isInteger(val) {
	var digits=""1234567890"";
	for (var i=0; i < val.length; i++) {
		if (digits.indexOf(val.charAt(i))==-1) { return false; }
		}
	return true;
	}
function _getInt(str,i,minlength,maxlength) {
	for (var x=maxlength; x>=minlength; x--) {
		var token=str.substring(i,i+x);
		if (token.length < minlength) { return null; }
		if (_isInteger(token)) { return token; }
		}
	return null;
	}
	
// ------------------------------------------------------------------
// getDateFromFormat( date_string , format_string )
//
// This function takes a date string and a format string. It matches
// If the date string matches the format string, it returns the 
// getTime() of the date. If it does not match, it returns 0.
// ------------------------------------------------------------------
function getDateFromFormat(val,format) {
	val=val+"""";
	format=format+"""";
	var i_val=0;
	var i_format=0;
	var c="""";
	var token="""";
	var token2="""";
	var x = 0,y = 0;
	var now=new Date();
	var year=now.getYear();
	var month=now.getMonth()+1;
	var date=1;
	var hh=now.getHours();
	var mm=now.getMinutes();
	var ss=now.getSeconds();
	var ampm="""";
	
	while (i_format < format.length) {
		// Get next token from format string
		c=format.charAt(i_format);
		token="""";
		while ((format.charAt(i_format)==c) && (i_format < format.length)) {
			token += format.charAt(i_format++);
			}
		// Extract contents of value based on format token
		if (token==""yyyy"" || token==""yy"" || token==""y"") {
			if (token==""yyyy"") { x=4;y=4; }
			if (token==""yy"")   { x=2;y=2; }
			if (token==""y"")    { x=2;y=4; }
			year=_getInt(val,i_val,x,y);
			if (year==null) { return 0; }
			i_val += year.length;
			if (year.length==2) {
				if (year > 70) { year=1900+(year-0); }
				else { year=2000+(year-0); }
				}
			}
		else if (token==""MMM""||token==""NNN""){
			month=0;
			for (var i=0; i<MONTH_NAMES.length; i++) {
				var month_name=MONTH_NAMES[i];
				if (val.substring(i_val,i_val+month_name.length).toLowerCase()==month_name.toLowerCase()) {
					if (token==""MMM""||(token==""NNN""&&i>11)) {
						month=i+1;
						if (month>12) { month -= 12; }
						i_val += month_name.length;
						break;
						}
					}
				}
			if ((month < 1)||(month>12)){return 0;}
			}
		else if (token==""EE""||token==""E""){
			for (var i=0; i<DAY_NAMES.length; i++) {
				var day_name=DAY_NAMES[i];
				if (val.substring(i_val,i_val+day_name.length).toLowerCase()==day_name.toLowerCase()) {
					i_val += day_name.length;
					break;
					}
				}
			}
		else if (token==""MM""||token==""M"") {
			month=_getInt(val,i_val,token.length,2);
			if(month==null||(month<1)||(month>12)){return 0;}
			i_val+=month.length;}
		else if (token==""dd""||token==""d"") {
			date=_getInt(val,i_val,token.length,2);
			if(date==null||(date<1)||(date>31)){return 0;}
			i_val+=date.length;}
		else if (token==""hh""||token==""h"") {
			hh=_getInt(val,i_val,token.length,2);
			if(hh==null||(hh<1)||(hh>12)){return 0;}
			i_val+=hh.length;}
		else if (token==""HH""||token==""H"") {
			hh=_getInt(val,i_val,token.length,2);
			if(hh==null||(hh<0)||(hh>23)){return 0;}
			i_val+=hh.length;}
		else if (token==""KK""||token==""K"") {
			hh=_getInt(val,i_val,token.length,2);
			if(hh==null||(hh<0)||(hh>11)){return 0;}
			i_val+=hh.length;}
		else if (token==""kk""||token==""k"") {
			hh=_getInt(val,i_val,token.length,2);
			if(hh==null||(hh<1)||(hh>24)){return 0;}
			i_val+=hh.length;hh--;}
		else if (token==""mm""||token==""m"") {
			mm=_getInt(val,i_val,token.length,2);
			if(mm==null||(mm<0)||(mm>59)){return 0;}
			i_val+=mm.length;}
		else if (token==""ss""||token==""s"") {
			ss=_getInt(val,i_val,token.length,2);
			if(ss==null||(ss<0)||(ss>59)){return 0;}
			i_val+=ss.length;}
		else if (token==""a"") {
			if (val.substring(i_val,i_val+2).toLowerCase()==""am"") {ampm=""AM"";}
			else if (val.substring(i_val,i_val+2).toLowerCase()==""pm"") {ampm=""PM"";}
			else {return 0;}
			i_val+=2;}
		else {
			if (val.substring(i_val,i_val+token.length)!=token) {return 0;}
			else {i_val+=token.length;}
			}
		}
	// If there are any trailing characters left in the value, it doesn't match
	if (i_val != val.length) { return 0; }
	// Is date valid for month?
	if (month==2) {
		// Check for leap year
		if ( ( (year%4==0)&&(year%100 != 0) ) || (year%400==0) ) { // leap year
			if (date > 29){ return 0; }
			}
		else { if (date > 28) { return 0; } }
		}
	if ((month==4)||(month==6)||(month==9)||(month==11)) {
		if (date > 30) { return 0; }
		}
	// Correct hours value
	if (hh<12 && ampm==""PM"") { hh=hh-0+12; }
	else if (hh>11 && ampm==""AM"") { hh-=12; }
	var newdate=new Date(year,month-1,date,hh,mm,ss);
	return newdate.getTime();
	}

// ------------------------------------------------------------------
// parseDate( date_string [, prefer_euro_format] )
//
// This function takes a date string and tries to match it to a
// number of possible date formats to get the value. It will try to
// match against the following international formats, in this order:
// y-M-d   MMM d, y   MMM d,y   y-MMM-d   d-MMM-y  MMM d
// M/d/y   M-d-y      M.d.y     MMM-d     M/d      M-d
// d/M/y   d-M-y      d.M.y     d-MMM     d/M      d-M
// A second argument may be passed to instruct the method to search
// for formats like d/M/y (european format) before M/d/y (American).
// Returns a Date object or null if no patterns match.
// ------------------------------------------------------------------
function parseDate(val, preferEuro) {
	var generalFormats=new Array('y-M-d','MMM d, y','MMM d,y','y-MMM-d','d-MMM-y','MMM d');
	var monthFirst=new Array('M/d/y','M-d-y','M.d.y','MMM-d','M/d','M-d');
	var dateFirst =new Array('d/M/y','d-M-y','d.M.y','d-MMM','d/M','d-M');
	var checkList=new Array('generalFormats',preferEuro?'dateFirst':'monthFirst',preferEuro?'monthFirst':'dateFirst');
	var d=null;
	for (var i=0; i<checkList.length; i++) {
		var l=eval(checkList[i]);
		for (var j=0; j<l.length; j++) {
			d=getDateFromFormat(val,l[j]);
			if (d!=0) { return new Date(d); }
			}
		}
	return null;
	}

function SVParseDate(val,preferEuro)
{
	var generalFormats=new Array('y-M-d h:mm:ss a','y-M-d h:mm a','y-M-d H:mm:ss','y-M-d H:mm','y-M-d','MMM d, y','MMM d,y','y-MMM-d','d-MMM-y','MMM d');
	var monthFirst=new Array('M/d/y h:mm:ss a','M/d/y h:mm a','M/d/y H:mm:ss','M/d/y','M-d-y','M-d-y hh:mm:ss a','M-d-y hh:mm a','M-d-y HH:mm:ss','M-d-y HH:mm','M.d.y','MMM-d','M/d','M-d');
	var dateFirst =new Array('d/M/y','d-M-y','d.M.y','d-MMM','d/M','d-M');
	var checkList=new Array('generalFormats',preferEuro?'dateFirst':'monthFirst',preferEuro?'monthFirst':'dateFirst');
	var d=null;
	for (var i=0; i<checkList.length; i++)
        {
		var l=eval(checkList[i]);
		for (var j=0; j<l.length; j++)
                {
			d=getDateFromFormat(val,l[j]);
			if (d!=0)
                        {
                            return new Date(d);
                        }
		}
	}
	return null;
}

function SVReplaceString(theSource, theReplace, theWith)
{
    var arr = new Array();
    var theIndex = theSource.indexOf(theReplace);
    while(theIndex != -1)
    {
        var s = theSource.substring(0, theIndex) + theWith;
        arr.push(s);
        theSource = theSource.substring(theIndex + theReplace.length);
        theIndex = theSource.indexOf(theReplace);
    }
    return arr.join("""") + theSource;
}

    function formatString(theDateNodeList, theType, theFormat)
    {
        var theNode;
        var theDateText;
        if(typeof(theDateNodeList.MoveNext) == ""undefined"")
        {
            theNode = theDateNodeList.nextNode();
            theDateText = theNode.text;
        }
        else
        {
            theDateNodeList.MoveNext();
            theDateText = theDateNodeList.Current.Value;
        }
        var theDate = SVParseDate(theDateText,false);
        var theReturn = theDate != null ? theDate.toString() : """";
        if(theDate != null)
        {
            var theDateFormat = """";
            var theTimeFormat = """";
            if(theFormat.indexOf(""dateFormat:Short Date;"") != -1)
            {
                theDateFormat = ""M/d/yyyy"";
            }
            else if(theFormat.indexOf(""dateFormat:Long Date;"") != -1)
            {
                theDateFormat = ""EE, MMM d, yyyy"";
            }
            else if(theFormat.indexOf(""dateFormat:Year Month;"") != -1)
            {
                theDateFormat = ""MMM, yyyy"";
            }
            else if(theFormat.indexOf(""dateFormat:Year Month;"") != -1)
            {
                theDateFormat = ""MMM, yyyy"";
            }
			else if(theFormat.indexOf(""dateFormat:none;"") != -1)
            {
                theDateFormat = """";
            }
            else
            {
                var idx = theFormat.indexOf(""dateFormat:"");
                if(idx != -1)
                {
                    theFormat = theFormat.substring(idx + 11);
                    idx = theFormat.indexOf("";"");
                    if(idx == -1)
                    {
                        theDateFormat = theFormat.substring(0, theFormat.length - 1);
                    }
                    else
                    {
                        theDateFormat = theFormat.substring(0, idx);
                    }
                    theDateFormat = SVReplaceString(theDateFormat, ""MMMM"", ""XXXX"");
                    theDateFormat = SVReplaceString(theDateFormat, ""MMM"", ""NNN"");
                    theDateFormat = SVReplaceString(theDateFormat, ""XXXX"", ""MMM"");
                    theDateFormat = SVReplaceString(theDateFormat, ""dddd"", ""EE"");
                }
            }
            idx = theFormat.indexOf(""timeFormat:"");
            if(idx != -1)
            {
                theFormat = theFormat.substring(idx + 11);
                idx = theFormat.indexOf("";"");
                if(idx == -1)
                {
                    theTimeFormat = theFormat.substring(0, theFormat.length - 1);
                }
                else
                {
                    theTimeFormat = theFormat.substring(0, idx);
                }
                if(theTimeFormat == ""none"")
                {
                    theTimeFormat = """";
                }
            }
            theFormat = theDateFormat;
            if(theTimeFormat.length > 0)
            {
                if(theFormat.length > 0)
                {
                    theFormat = theFormat + "" "" + theTimeFormat;
                }
                else
                {
                    theFormat = theTimeFormat;
                }
            }
            if(theFormat.length > 0)
            {
                theReturn = formatDate(theDate, theFormat);
            }
        }
        return theReturn;
    }
]]></msxsl:script>
<xsl:decimal-format name='european' decimal-separator=',' grouping-separator='.' />
<xsl:decimal-format name='French' decimal-separator=',' grouping-separator='&#160;' />
" +
        theXslContents.Substring(start2 + 1);
                }
            }
            // All remaining steps need '<html' somewhere in the text. The body and head extraction
            // below expect a single html page inside the first template.
            int start3 = theXslContents.IndexOf("<html");
            if (start3 != -1)
            {
                start3 = theXslContents.IndexOf("<xsl:template");
                if (start3 != -1)
                {
                    // start3 is first measured within the substring, so adding saveStart3 turns it
                    // back into the absolute index of the '>' that closes the first
                    // '<xsl:template' start tag.
                    int saveStart3 = start3;
                    start3 = theXslContents.Substring(start3).IndexOf(">");
                    if (start3 != -1)
                    {
                        start3 = start3 + saveStart3;


                        StringWriter writer = new StringWriter();
                        // The copy starts with everything up to and including the template's start
                        // tag. The '<span' written next opens the element that takes the body's
                        // place.
                        String theString = theXslContents.Substring(0, start3 + 1);
                        writer.Write(theString);
                        writer.Write("<span");

                        start3 = theXslContents.IndexOf("<body");
                        if (start3 != -1)
                        {
                            // Skipping the five characters of '<body' keeps the body's attributes
                            // and its closing '>'. So '<body style="x">' becomes '<span
                            // style="x">' in the copy. The head and the html wrapper fall out,
                            // because only the body's inner text, and then the text from the first
                            // '</xsl:template>' on, are added after it.
                            int theStart = start3 + 5;
                            start3 = theXslContents.LastIndexOf("</body>");
                            if (start3 != -1)
                            {
                                theString = theXslContents.Substring(theStart, start3 - theStart);
                                writer.Write(theString);
                                writer.Write("</span>");
                                // If the text has '</body>' but no '</xsl:template>', IndexOf
                                // returns -1 and Substring throws ArgumentOutOfRangeException.
                                start3 = theXslContents.IndexOf("</xsl:template>");
                                writer.Write(theXslContents.Substring(start3));
                                writer.Close();
                                // This copy uses the same GetViewFilename arguments as the write
                                // at the end of the method, which writes the fully rewritten text
                                // to that name. theXslContents itself is not changed here, so the
                                // steps below still work on the full html page.
                                MelriTro.SharedInfra.Services.Utils.WriteFile(GetViewFilename(theMsxmlVersion, theView), writer.ToString());
                                theView.Update();
                            }
                        }

                        start3 = theXslContents.IndexOf("<head");
                        if (start3 != -1)
                        {
                            start3 = theXslContents.Substring(start3).IndexOf(">") + start3;
                            if (start3 != -1)
                            {
                                // start4 points just past the '>' of the head start tag.
                                // LastIndexOf then takes the last '</head>' as the end of the head
                                // contents.
                                int start4 = start3 + 1;

                                start3 = theXslContents.LastIndexOf("</head>");
                                if (start3 != -1)
                                {
                                    // Wrapping the head contents in a span gives them one root, so
                                    // several sibling elements can be parsed as a single document.
                                    // Head markup that is not well-formed makes LoadXml throw.
                                    String theCssStyles = "<span>" + theXslContents.Substring(start4, start3 - start4) + "</span>";
                                    var theCssDoc = new XmlDocument();
                                    theCssDoc.LoadXml(theCssStyles);
                                    // The child list is copied with ToList first, because removing
                                    // nodes from the live ChildNodes collection while iterating it
                                    // would skip the node after each removal. Only elements named
                                    // style, in any letter case, are kept; text nodes, comments
                                    // and every other element are removed.
                                    foreach (XmlNode theNode in theCssDoc.DocumentElement.ChildNodes.Cast<XmlNode>().ToList())
                                    {
                                        if (theNode.Name.ToLower() != "style")
                                        {
                                            theNode.ParentNode.RemoveChild(theNode);
                                        }
                                    }
                                    // OuterXml is '<span>', then the kept style elements, then
                                    // '</span>'. Trimming 6 leading and 7 trailing characters
                                    // leaves only the style elements' markup.
                                    theCssStyles = theCssDoc.OuterXml.Substring(6, theCssDoc.OuterXml.Length - 6 - 7);

                                    // Only the first '.xdDTPicker' and the first 'overflow:' after
                                    // it are touched, and that declaration may belong to a later
                                    // rule if the picker rule has none. For example,
                                    // 'overflow:hidden;' becomes 'overflow:visible;', with
                                    // everything from the ';' on kept. If no ';' follows the
                                    // value, IndexOf gives -1 and Substring throws.
                                    int theIdx = theCssStyles.IndexOf(".xdDTPicker");
                                    if (theIdx != -1)
                                    {
                                        String theOverflow = "overflow:";
                                        int theStart2 = theCssStyles.IndexOf(theOverflow, theIdx);
                                        if (theStart2 != -1)
                                        {
                                            String theTemp = theCssStyles.Substring(0, theStart2 + theOverflow.Length);
                                            theTemp += "visible";
                                            theStart2 = theCssStyles.IndexOf(";", theStart2);
                                            theTemp += theCssStyles.Substring(theStart2);
                                            theCssStyles = theTemp;
                                        }
                                    }

                                    // The style markup goes to the view's CSS file, separate from
                                    // the XSL file.
                                    MelriTro.SharedInfra.Services.Utils.WriteFile(theView.CssFilename, theCssStyles);
                                }
                            }
                        }

                        // Take out those IE specific functions in XSL.
                        theXslContents = theXslContents.Replace("function-available('xdXDocument:GetDOM')", "true()");
                        // get-DOM() is removed, so a path written after it becomes absolute from
                        // the root of the current document. get-Role() becomes an empty string
                        // literal, written as &quot;&quot; because it sits inside an attribute
                        // value.
                        theXslContents = theXslContents.Replace("xdXDocument:get-DOM()", "");
                        theXslContents = theXslContents.Replace("xdXDocument:get-Role()", "&quot;&quot;");
                        // A datetime call whose options end with 'dateFormat:none;' right before
                        // the closing parenthesis gets a time format added, so the injected
                        // formatString prints the time. For example, 15:05:09 prints as '3:05:09
                        // PM'; 'tt' is the injected formatDate's alias for the AM/PM token.
                        // Options written in any other order are left as they are.
                        theXslContents = theXslContents.Replace("&quot;datetime&quot;,&quot;dateFormat:none;&quot;)", "&quot;datetime&quot;,&quot;dateFormat:none;timeFormat:h:mm:ss tt;&quot;)");
                        // The availability test for formatString is renamed to a marker so the
                        // generic function-available rewrite below cannot reach it. After that
                        // rewrite the marker becomes
                        // function-available('zenteVexFormatting:formatString') again, which
                        // points the test at the injected script.
                        theXslContents = theXslContents.Replace("function-available('xdFormatting:formatString')", "function-zentevex-available('zenteVexFormatting:formatString')");

                        // currencyInfo is rebuilt on every call, so it describes only the view
                        // processed last. Its entries are keyed by the first formatString
                        // argument, which is the bound field expression.
                        currencyInfo = new Hashtable();

                        bool isCurrencyCalc = false;
                        // First pass: formatString calls that format numbers, or dates under the
                        // MSXML6 constant, are replaced in a copy built in theFixedupXsl. theIdx2
                        // marks how far the source text has been copied so far.
                        StringWriter theFixedupXsl = new StringWriter();
                        int theIdx2 = 0;
                        // Matches a self-closing value-of whose select is exactly
                        // 'xdFormatting:formatString(arg,options)', with no ')' inside the
                        // options. Group 1 is the text up to the first comma; group 2 holds all
                        // remaining options, commas included.
                        Match theMatch = Regex.Match(theXslContents, @"<xsl:value-of select=\""xdFormatting:formatString\(([^,]+),([^)]+)\)\""[\s]*/>");
                        while (theMatch.Success)
                        {
                            // A match that is neither number-like nor a handled date stays in
                            // place. theIdx2 is not advanced for it, so its text is copied along
                            // with the next chunk.
                            if (theMatch.Groups[0].Value.IndexOf("currency") != -1 ||
                                theMatch.Groups[0].Value.IndexOf("number") != -1 ||
                                theMatch.Groups[0].Value.IndexOf("percentage") != -1)
                            {
                                isCurrencyCalc = true;
                                String theOption = theMatch.Groups[2].Value;
                                bool isCurrency = theOption.IndexOf("currency") != -1;
                                bool isPercent = theOption.IndexOf("percentage") != -1;
                                bool isNumber = theOption.IndexOf("number") != -1;
                                bool isNoCommas = theOption.IndexOf("grouping:0") != -1;

                                // numDigits stays -1 when the options contain no 'numDigits:'.
                                // That value means "unspecified" and later produces one optional
                                // decimal place. A digit string too long for an int makes
                                // Convert.ToInt32 throw OverflowException.
                                int numDigits = -1;
                                Match digitsMatch = Regex.Match(theOption, @"numDigits:([\d]+)");
                                if (digitsMatch.Success)
                                {
                                    String theCurType = digitsMatch.Groups[1].Value;
                                    numDigits = Convert.ToInt32(theCurType);
                                }

                                // negativeOrder defaults to 1, a leading minus. curLocale 0 means
                                // no locale: CultureInfo is then not consulted and a currency
                                // keeps '$', ',' and '.'.
                                int negativeOrder = 1;
                                digitsMatch = Regex.Match(theOption, @"negativeOrder:([\d]+)");
                                if (digitsMatch.Success)
                                {
                                    String theCurType = digitsMatch.Groups[1].Value;
                                    negativeOrder = Convert.ToInt32(theCurType);
                                }

                                int curLocale = 0;
                                digitsMatch = Regex.Match(theOption, @"currencyLocale:([\d]+)");
                                if (digitsMatch.Success)
                                {
                                    String theCurType = digitsMatch.Groups[1].Value;
                                    curLocale = Convert.ToInt32(theCurType);
                                }

                                // The defaults are an empty symbol, groups of three, ',' for
                                // grouping and '.' for decimals. Only a currency with a non-zero
                                // locale changes them, so plain numbers and percentages always use
                                // these values.
                                int thePositiveOrder = 0;
                                String theCurrency = "";
                                int theCurGroupLength = 3;
                                String theCurGroupSeparator = ",";
                                String theDecimalSeparator = ".";
                                if (isCurrency)
                                {
                                    theCurrency = "$";
                                    if (curLocale != 0)
                                    {
                                        // The locale is a numeric culture identifier. new
                                        // CultureInfo(int) throws for an unsupported identifier,
                                        // which ends the method.
                                        var theCultureInfo = new System.Globalization.CultureInfo(curLocale);
                                        theCurGroupSeparator = theCultureInfo.NumberFormat.CurrencyGroupSeparator;
                                        theDecimalSeparator = theCultureInfo.NumberFormat.CurrencyDecimalSeparator;

                                        theCurrency = theCultureInfo.NumberFormat.CurrencySymbol.Replace(".", ""); // for some reason CurrencySymbol had a '.' in it.

                                        // Only the first group size is used, so a culture whose
                                        // group sizes vary still gets uniform groups in the
                                        // pattern.
                                        theCurGroupLength = theCultureInfo.NumberFormat.CurrencyGroupSizes[0];

                                        // The CurrencyPositivePattern values mean: 0 is '$n', 1 is
                                        // 'n$', 2 is '$ n', 3 is 'n $'. The space for 2 and 3 is
                                        // folded into the symbol string, so the writes below only
                                        // decide whether the symbol goes before or after the
                                        // digits.
                                        thePositiveOrder = theCultureInfo.NumberFormat.CurrencyPositivePattern;
                                        if (thePositiveOrder.Equals(2))
                                            theCurrency = theCurrency + " ";
                                        else if (thePositiveOrder.Equals(3))
                                            theCurrency = " " + theCurrency;

                                        // An explicit numDigits option wins. The culture's
                                        // currency decimal digits are used only when no option was
                                        // given.
                                        if (numDigits == -1)
                                            numDigits = theCultureInfo.NumberFormat.CurrencyDecimalDigits;
                                    }
                                }

                                // Copies the unchanged text between the previous replaced match
                                // and this one, then moves the copy position past this match.
                                theFixedupXsl.Write(theXslContents.Substring(theIdx2, theMatch.Index - theIdx2));
                                theIdx2 = theMatch.Index + theMatch.Length;

                                // format-number applied to an empty string gives NaN. The
                                // xsl:choose therefore sends an empty field to the otherwise
                                // branch, which outputs the raw value unchanged.
                                theFixedupXsl.Write("<xsl:choose><xsl:when test=\"string-length(" + theMatch.Groups[1].Value + ") &gt; 0\"><xsl:value-of select=\"format-number(");
                                theFixedupXsl.Write(theMatch.Groups[1].Value);
                                theFixedupXsl.Write(", '");
                                // numberFormat collects the same positive pattern that is written
                                // to theFixedupXsl, so it can be repeated inside the negative
                                // subpattern after ';'.
                                StringWriter numberFormat = new StringWriter();
                                if (isCurrency)
                                {
                                    // For prefix patterns 0 and 2 the symbol is written before the
                                    // digits and then cleared, so the write after the digits adds
                                    // nothing. For patterns 1 and 3 the symbol is kept for that
                                    // later write. The stored entry is the symbol followed by the
                                    // group separator.
                                    using (StringWriter currencyWriter = new StringWriter())
                                    {
                                        currencyWriter.Write(theCurrency);
                                        currencyWriter.Write(theCurGroupSeparator);
                                        if (thePositiveOrder.Equals(0) || thePositiveOrder.Equals(2))
                                        {
                                            theFixedupXsl.Write(theCurrency);
                                            numberFormat.Write(theCurrency);
                                            theCurrency = "";
                                        }

                                        // SC-6661 store separator in the currency value
                                        currencyInfo[theMatch.Groups[1].Value.ToString()] = currencyWriter.ToString();
                                    }
                                }

                                // With grouping:0 the integer part is just '0', with no
                                // separators. Otherwise it is '#', then the separator, then enough
                                // '#' to fill one group, then '0'; for a group size of 3 that
                                // gives '#,##0'.
                                if (isNoCommas)
                                {
                                    theFixedupXsl.Write("0");
                                    numberFormat.Write("0");
                                }
                                else
                                {
                                    // For number formats the entry records the separator style:
                                    // 'euro' when the decimal separator is ',' and ',' otherwise.
                                    // It replaces any currency entry stored for the same field,
                                    // and a percentage entry replaces it in turn.
                                    if (isNumber)
                                    {
                                        StringWriter separatorWriter = new StringWriter();
                                        if (theDecimalSeparator.Equals(","))
                                        {
                                            separatorWriter.Write("euro");
                                        }
                                        else
                                        {
                                            separatorWriter.Write(",");
                                        }
                                        separatorWriter.Close();

                                        currencyInfo[theMatch.Groups[1].Value.ToString()] = separatorWriter.ToString();
                                    }
                                    theFixedupXsl.Write("#" + theCurGroupSeparator);
                                    numberFormat.Write("#" + theCurGroupSeparator);
                                    for (int i = 1; i < theCurGroupLength; i++)
                                    {
                                        theFixedupXsl.Write("#");
                                        numberFormat.Write("#");
                                    }
                                    theFixedupXsl.Write("0");
                                    numberFormat.Write("0");
                                }
                                // With numDigits -1 the pattern gets the separator and one '#', so
                                // one decimal digit shows only when present. 0 writes no fraction
                                // part, and n writes n zeros; for example, 2 gives '.00'.
                                if (numDigits == -1)
                                {
                                    theFixedupXsl.Write(theDecimalSeparator + "#");
                                    numberFormat.Write(theDecimalSeparator + "#");
                                }
                                else if (numDigits != 0)
                                {
                                    theFixedupXsl.Write(theDecimalSeparator);
                                    numberFormat.Write(theDecimalSeparator);
                                    for (int i = 0; i < numDigits; i++)
                                    {
                                        theFixedupXsl.Write("0");
                                        numberFormat.Write("0");
                                    }
                                }

                                // '%' in a format-number pattern multiplies the value by 100, so
                                // 0.25 renders as '25%'.
                                if (isPercent)
                                {
                                    theFixedupXsl.Write("%");
                                    numberFormat.Write("%");
                                    currencyInfo[theMatch.Groups[1].Value.ToString()] = "%";
                                }
                                // Adds the trailing symbol for suffix patterns; it is empty for
                                // prefix patterns and for non-currency formats. Worked example
                                // with no locale, numDigits:2 and negativeOrder:1: '$', then
                                // '#,##0', then '.00' gives '$#,##0.00', and the switch below
                                // appends ';-$#,##0.00'.
                                theFixedupXsl.Write(theCurrency);
                                numberFormat.Write(theCurrency);
                                numberFormat.Close();
                                // Builds the negative subpattern from negativeOrder. 0 wraps the
                                // pattern in parentheses. 1 and 2 put '-' before it, 2 with a
                                // space. 3 and 4 put '-' after it, 4 with a space. Any other value
                                // adds no ';' part, so format-number falls back to its default
                                // minus prefix.
                                switch (negativeOrder)
                                {
                                    case 0:
                                        theFixedupXsl.Write(";(");
                                        theFixedupXsl.Write(numberFormat.ToString());
                                        theFixedupXsl.Write(")");
                                        break;
                                    case 1:
                                    case 2:
                                        theFixedupXsl.Write(";-");
                                        if (negativeOrder == 2)
                                        {
                                            theFixedupXsl.Write(" ");
                                        }
                                        theFixedupXsl.Write(numberFormat.ToString());
                                        break;
                                    case 3:
                                    case 4:
                                        theFixedupXsl.Write(";");
                                        theFixedupXsl.Write(numberFormat.ToString());
                                        if (negativeOrder == 4)
                                        {
                                            theFixedupXsl.Write(" ");
                                        }
                                        theFixedupXsl.Write("-");
                                        break;
                                }


                                theFixedupXsl.Write("'");
                                // A pattern with a ',' decimal separator names one of the decimal
                                // formats injected after xsl:output, so its separators are read
                                // the right way. Whitespace grouping selects 'French'
                                // (Char.IsWhiteSpace is true for the no-break space); any other
                                // grouping selects 'european'.
                                if (theDecimalSeparator.Equals(","))
                                {
                                    // See http://msdn.microsoft.com/en-us/library/ms167616(v=VS.100).aspx#7
                                    if (!isNoCommas && !string.IsNullOrEmpty(theCurGroupSeparator) && Char.IsWhiteSpace(theCurGroupSeparator, 0))
                                        theFixedupXsl.Write(", 'French'");
                                    else
                                        theFixedupXsl.Write(", 'european'");
                                }
                                // The otherwise branch outputs the raw field value when the field
                                // is empty.
                                theFixedupXsl.Write(")\"/></xsl:when><xsl:otherwise><xsl:value-of select=\"");
                                theFixedupXsl.Write(theMatch.Groups[1].Value);
                                theFixedupXsl.Write("\"/></xsl:otherwise></xsl:choose>");
                            }
                            else if (theMatch.Groups[0].Value.IndexOf("date") != -1)
                            {
                                // Dates are rewritten here only for the MSXML6 constant. For other
                                // versions the match stays in place and is handled by the second
                                // pass. isCurrencyCalc is set so the rebuilt text is used.
                                if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
                                {
                                    isCurrencyCalc = true;
                                    String theOption = theMatch.Groups[2].Value;
                                    String theNewDateOption = "";
                                    // Built-in format names map to format-date patterns; for
                                    // example, 'dateFormat:Short Date' maps to 'M/dd/yyyy'. A
                                    // custom format is taken only when a ';' follows it; otherwise
                                    // the pattern stays empty.
                                    if (theOption.IndexOf("dateFormat:Short Date") != -1)
                                    {
                                        theNewDateOption = "M/dd/yyyy";
                                    }
                                    else if (theOption.IndexOf("dateFormat:Long Date") != -1)
                                    {
                                        theNewDateOption = "dddd, MMMM dd, yyyy";
                                    }
                                    else if (theOption.IndexOf("dateFormat:Year Month") != -1)
                                    {
                                        theNewDateOption = "MMMM, yyyy";
                                    }
                                    else if (theOption.IndexOf("dateFormat:") != -1)
                                    {
                                        String theFind = "dateFormat:";
                                        int theFindStart = theOption.IndexOf(theFind);
                                        int end = theOption.IndexOf(";", theFindStart);
                                        if (end != -1)
                                        {
                                            theNewDateOption = theOption.Substring(theFindStart + theFind.Length, end - (theFindStart + theFind.Length));
                                        }
                                    }
                                    theFixedupXsl.Write(theXslContents.Substring(theIdx2, theMatch.Index - theIdx2));
                                    theIdx2 = theMatch.Index + theMatch.Length;

                                    // translate replaces every space with 'T'. A stored value
                                    // shaped like 'yyyy-MM-dd HH:mm:ss' therefore reaches
                                    // format-date as 'yyyy-MM-ddTHH:mm:ss'.
                                    theFixedupXsl.Write("<xsl:value-of select=\"msxsl:format-date(translate(" + theMatch.Groups[1].Value + ", ' ', 'T'), '" + theNewDateOption + "')\"/>");
                                }
                            }
                            theMatch = theMatch.NextMatch();
                        }
                        // When nothing was replaced, the copy is discarded and theXslContents
                        // stays as it was. Otherwise the text after the last replaced match is
                        // appended.
                        if (isCurrencyCalc)
                        {
                            theFixedupXsl.Write(theXslContents.Substring(theIdx2, theXslContents.Length - theIdx2));
                            theFixedupXsl.Close();
                            theXslContents = theFixedupXsl.ToString();
                        }

                        ArrayList theOriginalGroup = new ArrayList();
                        ArrayList theNewGroup = new ArrayList();
                        // Second pass, over every formatString value-of still present, with any
                        // options up to the element's '>'. Inside the attribute the options use
                        // &quot; entities, so the '[^"]*' in boundMatch spans them and stops at
                        // the attribute's closing quote.
                        theMatch = Regex.Match(theXslContents, @"<xsl:value-of select=\""xdFormatting:formatString\(([^,]+),[^>]+>");
                        while (theMatch.Success)
                        {
                            String theFinalRepl = theMatch.Groups[0].Value;
                            Match boundMatch = Regex.Match(theFinalRepl, "\\\"xdFormatting:formatString[^\"]*\\\"");
                            if (boundMatch.Success)
                            {
                                // theOriginalGroup and theNewGroup are filled in step, so index i
                                // pairs an original select value with its replacement.
                                theOriginalGroup.Add(boundMatch.Groups[0].Value);
                                // Under MSXML 3 a date call keeps its arguments and only switches
                                // to the injected script's prefix. For example,
                                // "xdFormatting:formatString(my:d,...)" becomes
                                // "zenteVexFormatting:formatString(my:d,...)".
                                if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML3 && boundMatch.Groups[0].Value.IndexOf("date") != -1)
                                {
                                    String theString2 = boundMatch.Groups[0].Value;
                                    theString2 = theString2.Replace("xdFormatting:", "zenteVexFormatting:");
                                    theNewGroup.Add(theString2);
                                }
                                else
                                {
                                    // Any other remaining call is reduced to its first argument,
                                    // so the value is output unformatted. For example,
                                    // select="xdFormatting:formatString(my:n,...)" becomes
                                    // select="my:n".
                                    theNewGroup.Add("\"" + theMatch.Groups[1].Value + "\"");
                                }
                            }
                            theMatch = theMatch.NextMatch();
                        }
                        // Replacements are applied after the scan, each one over the whole text.
                        // When several originals are identical, the first Replace already changes
                        // all of them.
                        for (int i = 0, cnt = theOriginalGroup.Count; i < cnt; i++)
                        {
                            theXslContents = theXslContents.Replace((String)theOriginalGroup[i], (String)theNewGroup[i]);
                        }

                        // Just replace these now to help with the setup since I had to upload a client copy version of zentevex.js.  I took the original out of the NEtSVFormPackagerWS project and changed some things.
                        String theFind2 = @"function-available\('[^']+'\)";
                        // Every function-available('name') still present, whatever the name, goes
                        // to ReplaceFunctionAvailable. The formatString test is out of reach
                        // because of the marker set earlier.
                        theXslContents = Regex.Replace(theXslContents, theFind2, new MatchEvaluator(ReplaceFunctionAvailable));

                        // Matches comparisons like "ipApp:GetMajorVersion() &gt; 11": one space, a
                        // token without spaces, one space, then digits.
                        theFind2 = @"ipApp:GetMajorVersion\(\)[ ][^ ]+[ ][0-9]+";
                        // The same evaluator also receives GetMajorVersion comparisons.
                        theXslContents = Regex.Replace(theXslContents, theFind2, new MatchEvaluator(ReplaceFunctionAvailable));

                        // Turns the marker back into a real function-available test, now for the
                        // injected script's prefix.
                        theXslContents = theXslContents.Replace("function-zentevex-available('zenteVexFormatting:formatString')", "function-available('zenteVexFormatting:formatString')");

                        // GetDOM is matched with both quoting styles: escaped double quotes
                        // (&quot;) as found inside attributes, and single quotes.
                        theFind2 = "xdXDocument:GetDOM\\(&quot;([^&]+)&quot;\\)";
                        // Group 1 is the name passed to GetDOM. In the &quot; form the name cannot
                        // contain '&'; in the single-quote form it cannot contain a quote.
                        // Availability tests for GetDOM were already turned into true() earlier.
                        theXslContents = Regex.Replace(theXslContents, theFind2, new MatchEvaluator(ReplaceGetDOM));
                        theFind2 = "xdXDocument:GetDOM\\('([^']+)'\\)";
                        theXslContents = Regex.Replace(theXslContents, theFind2, new MatchEvaluator(ReplaceGetDOM));

                        // Group 1 is Nz's argument up to the first ')'. An argument that contains
                        // a call is cut short, and only that partial match reaches ReplaceNzInXsl.
                        theFind2 = @"xdMath:Nz\(([^)]+)\)";
                        theXslContents = Regex.Replace(theXslContents, theFind2, new MatchEvaluator(ReplaceNzInXsl));

                        // Cache lookup by view name. The dependent-field computation below runs
                        // once per view name; later calls for the same view reuse the stored table
                        // even when the XSL differs.
                        var theDependentFieldsHashtable = (Hashtable)theViewToDependentFields[theView.Viewname];
                        if (theDependentFieldsHashtable == null)
                        {
                            theDependentFieldsHashtable = new Hashtable();

                            // Working copies of the elements and elementTypes members, kept
                            // parallel by index. Each pass removes a field from both lists at the
                            // same index and steps i back, so the element shifted into slot i is
                            // checked next and a field already marked is not tested again.
                            var theSVElements = new ArrayList();
                            theSVElements.AddRange(elements);
                            var theSVElementTypes = new ArrayList();
                            theSVElementTypes.AddRange(elementTypes);

                            // We can shortcut the partial loading if the Manifest Fields Hashtable is large
                            // This means we have already processed it for another view
                            if (theManifestFields.Count > 1)
                            {
                                // theManifestFields holds the 'ZenteVex:Processed' marker once the
                                // manifest has been scanned. A Count above 1 therefore means the
                                // scan found at least one field, and those fields are marked here
                                // without rescanning. With a Count of exactly 1 the scan ran and
                                // found nothing, so neither this shortcut nor the scan below runs.
                                for (int i = 0; i < theSVElements.Count; i++)
                                {
                                    String theElemName = (String)theSVElements[i];
                                    if (theManifestFields[theElemName] != null)
                                    {
                                        theDependentFieldsHashtable[(String)theSVElements[i]] = 1;
                                        theSVElementTypes.RemoveAt(i);
                                        theSVElements.RemoveAt(i);
                                        i--;
                                    }
                                }
                            }

                            for (int i = 0; i < theSVElements.Count; i++)
                            {
                                String theSvType = (String)theSVElementTypes[i];
                                // StartsWith covers both 'xsd:date' and 'xsd:dateTime', so every
                                // date-typed field is treated as dependent.
                                if (theSvType.StartsWith("xsd:date"))
                                {
                                    theDependentFieldsHashtable[(String)theSVElements[i]] = 1;
                                    theSVElementTypes.RemoveAt(i);
                                    theSVElements.RemoveAt(i);
                                    i--;
                                }
                            }

                            // take any field that appears multiple times as duplicate function calling (?)
                            var theSelectMatchVarGroup = new Hashtable();
                            // Counts select attributes that contain no '(' and do have a prefix.
                            // The key is the text after the first ':': 'my:Qty' counts as 'Qty',
                            // while 'my:Group/my:Qty' counts as 'Group/my:Qty' and so never equals
                            // a bare element name.
                            theFind2 = "select=\"([^\\\"]+)\"";
                            theMatch = Regex.Match(theXslContents, theFind2);
                            while (theMatch.Success)
                            {
                                String theSelVal = theMatch.Groups[1].Value;
                                if (theSelVal.IndexOf("(") == -1)
                                {
                                    var theIdx = theSelVal.IndexOf(":");
                                    if (theIdx != -1)
                                    {

                                        theSelVal = theSelVal.Substring(theIdx + 1);
                                        if (theSelectMatchVarGroup[theSelVal] == null)
                                        {
                                            theSelectMatchVarGroup[theSelVal] = 1;
                                        }
                                        else
                                        {
                                            theSelectMatchVarGroup[theSelVal] = (int)theSelectMatchVarGroup[theSelVal] + 1;
                                        }
                                    }
                                }
                                theMatch = theMatch.NextMatch();
                            }

                            for (int i = 0; i < theSVElements.Count; i++)
                            {
                                String theSvElem = (String)theSVElements[i];

                                // A field selected by two or more such attributes is marked
                                // dependent.
                                if (theSelectMatchVarGroup[theSvElem] != null && (int)theSelectMatchVarGroup[theSvElem] > 1)
                                {
                                    theDependentFieldsHashtable[(String)theSVElements[i]] = 1;
                                    theSVElementTypes.RemoveAt(i);
                                    theSVElements.RemoveAt(i);
                                    i--;
                                }
                            }

                            var theFormatNumberList = new ArrayList();
                            // Lists format-number calls up to their first ')', including the calls
                            // produced by the first pass.
                            theFind2 = @"format-number\([^\)]+\)";
                            theMatch = Regex.Match(theXslContents, theFind2);
                            while (theMatch.Success)
                            {
                                String theVal = theMatch.Groups[0].Value;
                                theFormatNumberList.Add(theVal);
                                theMatch = theMatch.NextMatch();
                            }

                            for (int i = 0; i < theSVElements.Count; i++)
                            {
                                String theSvElem = (String)theSVElements[i];
                                // The element may carry any prefix and must be followed by a
                                // character that is not a letter, digit, '-' or '_'. So
                                // 'format-number(my:Total,' matches Total but not Tot. Each listed
                                // call is consumed by the first element that matches it.
                                String theFind = @"[a-zA-Z0-9\-_]+:" + theSvElem;
                                String theFind3 = @"format-number\(" + theFind + @"[^a-zA-Z0-9\-_]";
                                for (int idx3 = 0; idx3 < theFormatNumberList.Count; idx3++)
                                {
                                    String theVal = (String)theFormatNumberList[idx3];
                                    var idxMatch = Regex.Match(theVal, theFind3);
                                    if (idxMatch.Success)
                                    {
                                        theDependentFieldsHashtable[(String)theSVElements[i]] = 1;
                                        theSVElementTypes.RemoveAt(i);
                                        theSVElements.RemoveAt(i);
                                        i--;
                                        theFormatNumberList.RemoveAt(idx3);
                                        break;
                                    }
                                }
                            }

                            // Runs once per theManifestFields table, because the marker makes
                            // Count non-zero for later views. A quick IndexOf for ':name' filters
                            // first, and the regex then confirms a whole name with any prefix.
                            // Every header section ends with CRLF, so a reference at the very end
                            // still has a character after it.
                            if (theManifestFields.Count == 0)
                            {
                                // We only need to do this once for each form package
                                // Because this will be the same in all the other views

                                // There is no Manifest fields, get the initial values now
                                // Only check if Manifest is loaded
                                // Else, the brute force method is accurate enough since
                                // There will be not many references at all (views 2-10 are very-very simple from experience, justifying rough calc.)
                                theManifestFields["ZenteVex:Processed"] = 1;
                                for (int i = 0; i < theSVElements.Count; i++)
                                {
                                    String theSvElem = (String)theSVElements[i];

                                    // Loosely determine if the manifest references the name at all
                                    if (theHeader.IndexOf(":" + theSvElem) != -1)
                                    {
                                        String theFind = @"[a-zA-Z0-9\-_]+:" + theSvElem;
                                        String theFind3 = theFind + @"[^a-zA-Z0-9\-_]";
                                        var idxMatch = Regex.Match(theHeader, theFind3);
                                        if (idxMatch.Success)
                                        {
                                            // Found fields go into the shared table, which later
                                            // views read through the shortcut above.
                                            theManifestFields[theSVElements[i]] = 1;
                                            theDependentFieldsHashtable[(String)theSVElements[i]] = 1;
                                            theSVElementTypes.RemoveAt(i);
                                            theSVElements.RemoveAt(i);
                                            i--;
                                        }
                                    }
                                }
                            }
                            // Stores the table under the view name, so later calls for this view
                            // skip the whole computation.
                            theViewToDependentFields[theView.Viewname] = theDependentFieldsHashtable;
                        }
                        var theKeys = new ArrayList();
                        foreach (String theKey in theDependentFieldsHashtable.Keys)
                        {
                            theKeys.Add(theKey);
                        }
                        // Hashtable key order is unspecified, so the keys are sorted with
                        // StringComparer to give dependentFields a stable order.
                        theKeys.Sort(new StringComparer());
                        dependentFields = (String[])theKeys.ToArray(typeof(String));

                        // Adds a required-field marker for each entry of nonBlankFields. theXsl2
                        // restarts from the current theXslContents for every field, so markers
                        // added for earlier fields carry over. theFoundHassle collects the pieces
                        // that are joined back together at the end.
                        if (nonBlankFields != null)
                        {
                            for (int idx = 0; idx < nonBlankFields.Length; idx++)
                            {
                                var theFoundHassle = new ArrayList();
                                String theXsl2 = theXslContents;
                                String theSearchFor = nonBlankFields[idx];
                                if (theSearchFor != null)
                                {
                                    // Only the last path segment is searched for.
                                    int theFind = theSearchFor.LastIndexOf("/");
                                    if (theFind != -1)
                                    {
                                        theSearchFor = theSearchFor.Substring(theFind + 1);
                                    }
                                    String theSearchFor2 = theSearchFor;
                                    // The binding only has to end with that segment, so 'Total'
                                    // also matches 'my:GrandTotal'. The first match captures the
                                    // whole binding, for example 'my:Group/my:Total', and the
                                    // generated string-length tests use it.
                                    var theZenteVexMatch = Regex.Match(theXsl2, "xd:binding=\\\"([^\"]*" + theSearchFor + ")\\\"");
                                    if (theZenteVexMatch.Success)
                                    {
                                        theSearchFor2 = theZenteVexMatch.Groups[1].ToString();
                                    }

                                    while (theZenteVexMatch.Success)
                                    {
                                        start3 = theZenteVexMatch.Index;
                                        // The nearest '<' before the attribute starts the bound
                                        // element. Its tag name runs from after that '<' to the
                                        // first space.
                                        start3 = theXsl2.Substring(0, start3).LastIndexOf("<");
                                        theFoundHassle.Add(theXsl2.Substring(0, start3));
                                        theXsl2 = theXsl2.Substring(start3);
                                        start3 = theXsl2.IndexOf(" ");
                                        String theSectionType = theXsl2.Substring(1, start3 - 1);

                                        start3 = theXsl2.IndexOf(">");
                                        String theStartTag = theXsl2.Substring(0, start3 + 1);

                                        // SC-8859
                                        // If there is attribute available to disable editing, do not apply required field mark there.
                                        if (theStartTag.IndexOf("xd:disableEditing=\"yes\"") != -1)
                                        {
                                            // An element with editing disabled is copied
                                            // unchanged, and the search resumes after its start
                                            // tag, so it gets no marker and no width rule.
                                            theFoundHassle.Add(theStartTag);
                                            theXsl2 = theXsl2.Substring(start3 + 1);
                                            theZenteVexMatch = Regex.Match(theXsl2, @"xd:binding=\""[^\""]*" + theSearchFor + @"\""");
                                            continue;
                                        }

                                        bool theHadWidthFlag = false;
                                        // A full-width style is taken out of the start tag and
                                        // replaced by an xsl:attribute placed right after it. XSLT
                                        // requires attributes to be added before any child
                                        // content, and this order meets that rule.
                                        if (theStartTag.IndexOf("style=\"WIDTH: 100%\"") != -1)
                                        {
                                            theStartTag = theStartTag.Replace("style=\"WIDTH: 100%\"", "");
                                            theHadWidthFlag = true;
                                        }

                                        theXsl2 = theXsl2.Substring(start3 + 1);

                                        theFoundHassle.Add(theStartTag);
                                        if (theHadWidthFlag)
                                        {
                                            // The width drops to 95% while the bound value is
                                            // empty and returns to 100% once it has text.
                                            var theFinalRepl = @"
<xsl:attribute name=""style"">
  <xsl:choose>
    <xsl:when test=""string-length(" + theSearchFor2 + @")=0"">
      <xsl:text>WIDTH: 95%</xsl:text>
    </xsl:when>
    <xsl:otherwise>
      <xsl:text>WIDTH: 100%</xsl:text>
    </xsl:otherwise>
  </xsl:choose>
</xsl:attribute>
";
                                            theFoundHassle.Add(theFinalRepl);
                                        }

                                        // The element's content runs to the first closing tag with
                                        // the same name after the start tag. The marker goes right
                                        // after that tag's '>'.
                                        start3 = theXsl2.IndexOf("</" + theSectionType);
                                        start3 = theXsl2.IndexOf(">", start3);

                                        theFoundHassle.Add(theXsl2.Substring(0, start3 + 1));

                                        // Place after original input control
                                        string theRequiredFlagMarkup = @"
<xsl:if test=""string-length(" + theSearchFor2 + @")=0"">
  <span class=""sv-required-field-indicator""><xsl:text>*</xsl:text></span>
</xsl:if>
";
                                        // The asterisk appears only while the bound value is
                                        // empty.
                                        theFoundHassle.Add(theRequiredFlagMarkup);
                                        theXsl2 = theXsl2.Substring(start3 + 1);
                                        theZenteVexMatch = Regex.Match(theXsl2, @"xd:binding=\""[^\""]*" + theSearchFor + @"\""");
                                    }
                                }

                                // Appends the text after the last bound element. If nothing
                                // matched, that is the whole text, and the join leaves the
                                // stylesheet unchanged.
                                if (theXsl2.Length > 0) theFoundHassle.Add(theXsl2);
                                theXslContents = string.Join("", (String[])theFoundHassle.ToArray(typeof(String)));
                            }
                        }

                        // finish
                        MelriTro.SharedInfra.Services.Utils.WriteFile(GetViewFilename(theMsxmlVersion, theView), theXslContents);
                        // Runs right after the rewritten stylesheet is written under the
                        // GetViewFilename name, the same name the body copy was written to
                        // earlier.
                        theView.Update();
                    }
                }
            }
        }

        #endregion
    }
}
