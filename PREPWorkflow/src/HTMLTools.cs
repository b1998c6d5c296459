/*
 * Static helpers that build HTML markup as strings, each returning one opening tag, closing tag or
 * element for callers to concatenate into a page. Almost every helper appends Environment.NewLine
 * so the generated source has one tag per line; Image is the only one that does not. Overloads
 * taking attrs insert that text verbatim after a space inside the tag, so callers must supply
 * ready-made attribute markup such as border="1". Passing null to an attrs overload yields the
 * same tag as the parameterless form.
 */
using System;
using System.Configuration;

namespace PREPWorkflow
{
    /// <summary>
    /// Use the HTMLTools class to easily format data for display in any HTML document.
    /// </summary>
    public class HTMLTools
    {
        public HTMLTools()
        {

        }

        public static string StartPage() { return "<HTML>" + Environment.NewLine; }
        public static string EndPage() { return "</HTML>" + Environment.NewLine; }

        public static string StartStyle() { return "<STYLE>" + Environment.NewLine; }
        public static string EndStyle() { return "</STYLE>" + Environment.NewLine; }

        public static string StartHead() { return "<HEAD>" + Environment.NewLine; }
        public static string EndHead() { return "</HEAD>" + Environment.NewLine; }
        public static string Title(string titleText) { return "<TITLE>" + titleText + "</TITLE>" + Environment.NewLine; }

        public static string StartBody() { return "<BODY>" + Environment.NewLine; }
        /// <summary>
        /// With attrs "bgcolor=white" this returns "&lt;BODY bgcolor=white&gt;" plus a newline; an
        /// empty string yields "&lt;BODY &gt;".
        /// </summary>
        public static string StartBody(string attrs) {
            if (attrs != null)
                return "<BODY " + attrs + ">" + Environment.NewLine;
            else
                return "<BODY>" + Environment.NewLine;
        }
        public static string EndBody() { return "</BODY>" + Environment.NewLine; }


        public static string StartTable() { return "<TABLE>" + Environment.NewLine; }
        public static string StartTable(string attrs)
        {
            if (attrs != null)
                return "<TABLE " + attrs + ">" + Environment.NewLine;
                else
                return "<TABLE>" + Environment.NewLine;
        }
        public static string EndTable() { return "</TABLE>" + Environment.NewLine; }

        public static string StartRow() { return "<TR>" + Environment.NewLine; }
        public static string StartRow(string attrs){
            if (attrs != null)
                return "<TR " + attrs + ">" + Environment.NewLine;
                else
                return "<TR>" + Environment.NewLine;
        }
        public static string EndRow() { return "</TR>" + Environment.NewLine; }

        public static string StartCol(string attrs)
        {
            if (attrs != null)
                return "<TD " + attrs + ">" + Environment.NewLine;
            else
                return "<TD>" + Environment.NewLine;
        }
        public static string StartCol() { return "<TD>" + Environment.NewLine; }
        public static string EndCol() { return "</TD>" + Environment.NewLine; }

        public static string EmptyLine() { return "<P>&nbsp;</P>" + Environment.NewLine; }
        /// <summary>
        /// The src is the PREPWorkflow.ImagePath app setting joined directly to imgSrc, so the
        /// setting must carry any trailing separator: a path "/img/" and imgSrc "ok.gif" give
        /// src="/img/ok.gif". No newline follows, so the image can sit inline in text.
        /// </summary>
        public static string Image(string imgSrc, string altTag) { return "<img border=\"0\" src=\"" + ConfigurationSettings.AppSettings["PREPWorkflow.ImagePath"] + imgSrc + "\" alt=\"" + altTag + "\" />"; }
        public static string Break() { return "<BR/>" + Environment.NewLine; }

        public static string HorozontalRule() { return "<HR/>" + Environment.NewLine; }
        /// <summary>
        /// With null attrs this returns "&lt;HR&gt;", not the "&lt;HR/&gt;" of the parameterless
        /// overload.
        /// </summary>
        public static string HorozontalRule(string attrs)
        {
            if (attrs != null)
                return "<HR " + attrs + ">" + Environment.NewLine;
            else
                return "<HR>" + Environment.NewLine;
        }

        public static string StartSpan(string attrs)
        {
            if (attrs != null)
                return "<SPAN " + attrs + ">" + Environment.NewLine;
            else
                return "<SPAN>" + Environment.NewLine;

        }
        public static string EndSpan() { return "</SPAN>" + Environment.NewLine; }

        /// <summary>
        /// Wraps the text in &lt;!-- --&gt;; the text is not checked, so it must not itself contain
        /// "--&gt;".
        /// </summary>
        public static string Comment(string commentText) { return "<!--" + commentText + "-->" + Environment.NewLine; }

        public static string Literal(string literalText) { return literalText + Environment.NewLine; }

        /// <summary>
        /// Both method and action are placed inside double quotes as given, so neither may contain
        /// a double quote.
        /// </summary>
        public static string StartForm(string method, string action) { return "<FORM method=\"" + method + "\" action=\"" + action + "\">" + Environment.NewLine; }
        public static string EndForm() { return "</FORM>" + Environment.NewLine; }
        public static string Input(string attrs) { return "<INPUT " + attrs + ">" + Environment.NewLine; }
    }
}
