/*
 * Checks a posted form against an XML rule document and, when every field passes, runs the actions
 * that document lists. A constructor loads the rules, a validator root with field and action
 * children, and keeps the posted values. IsValid copies each posted value into its field, checks
 * it with IsNodeValid, and writes valid, bot, send and exception markers back into the same
 * document. Actions run only after that: one sends an HTML summary mail, the other invokes a
 * method found by reflection, so both see the normalized values and the markers. The document is
 * therefore input and result at once, and each IsValid call changes it.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using melteno.Site.Managers;
using Melteno.Site.Managers;
using System.Web;

namespace Melteno.Site.Helpers
{
    public class Validator
    {
        #region Properties

        /// <summary>
        /// Read from the id attribute of the /validator root; it names the form in the first line
        /// of the summary mail.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Set only by the FileInfo constructor.
        /// </summary>
        public FileInfo XmlInfo { get; private set; }

        /// <summary>
        /// The rule document; IsValid writes its results into it, so after the call it also holds
        /// the outcome.
        /// </summary>
        public XmlManager Xml { get; private set; }

        /// <summary>
        /// Posted values, looked up by each field's id attribute; stays null when no rule document
        /// was loaded, which makes IsValid return false.
        /// </summary>
        public NameValueCollection Post { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Uses a rule document that is already loaded instead of reading one from disk; Id and
        /// Post are set only when that manager holds a document.
        /// </summary>
        public Validator(XmlManager xml, NameValueCollection post, bool x)
        {
            Xml = xml;

            if (Xml.Xml != null)
            {
                Id = Xml.GetAttributeValue("/validator", "id");
                Post = post;
            }
        }

        /// <summary>
        /// Loads the rule document from disk; when the file is missing, Xml stays null and IsValid
        /// has no document to mark.
        /// </summary>
        public Validator(FileInfo xmlInfo, NameValueCollection post)
        {
            XmlInfo = xmlInfo;

            if (XmlInfo.Exists)
            {
                Xml = new XmlManager(XmlInfo);

                if (Xml.Xml != null)
                {
                    Id = Xml.GetAttributeValue("/validator", "id");
                    Post = post;
                }
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Runs without a bot check value, so the bot flag stays set and every field that has a
        /// validator child fails; see IsValid(string).
        /// </summary>
        public bool IsValid()
        {
            return IsValid(null);
        }

        public bool IsValid(string botCheck)
        {
            bool valid = true;
            // Treated as a bot until botCheck shows otherwise.
            bool bot = true;

            if (Post == null)
            {
                valid = false;
            }
            else
            {
                // The submission counts as human only when botCheck parses as a time and
                // DateTimeManager reports more than 2 seconds between that time and now; a value
                // that is missing or cannot be parsed leaves bot true.
                if (!string.IsNullOrEmpty(botCheck))
                {
                    DateTime? t = DateTimeManager.Parse(botCheck);

                    if (t != null && DateTimeManager.DateDiff(DateTimeManager.Interval.Second, (DateTime)t, DateTime.Now) > 2)
                    {
                        bot = false;
                    }
                }

                // The marker is written before the field loop, and IsNodeValid then fails every
                // validator child of every field.
                if (bot)
                {
                    XmlNode n = Xml.GetNode("/validator");
                    n.AddAttribute("bot", "true");
                }

                // Each field is filled with its posted value before it is checked, so the value
                // child always exists when IsNodeValid reads it.
                foreach (XmlNode f in Xml.GetNodeList("/validator/field"))
                {
                    string id = f.GetString("id");
                    // Null when the post has no key matching the field id.
                    string value = Post[id];

                    XmlNode v = f.HasChildNodes ? f.ChildNode("value") : null;

                    if (v != null)
                    {
                        // An existing value child is emptied first, so a repeated IsValid call
                        // replaces the stored value instead of adding to it.
                        v.InnerXml = "";
                        v.InnerText = "";

                        v.CreateCData(Xml, value);
                    }
                    else
                    {
                        // Without a value child, one is created as the field's first child to hold
                        // the posted value as CDATA.
                        f.CreateFirst(Xml, "value").CreateCData(Xml, value);
                    }

                    // Every field is checked even after one fails, so each field gets its own
                    // valid attribute and markers.
                    if (!IsNodeValid(f, bot))
                    {
                        valid = false;
                    }
                }
            }

            // Without a loaded rule file there is no document to mark.
            XmlNode formValidator = Xml?.GetNode("/validator");
            formValidator?.AddAttribute("valid", valid ? "true" : "false");

            // Actions run only when every field passed, so a bot submission never reaches them.
            if (valid)
            {
                // Action types other than email and cs are ignored.
                foreach (XmlNode action in Xml.GetNodeList("/validator/action"))
                {
                    if (action != null)
                    {
                        string t = action.GetString("type");

                        switch (t)
                        {
                            case "email":

                                string subject = action.GetString("subject");

                                using (MailMessage m = new MailMessage())
                                {
                                    m.Subject = subject;
                                    m.IsBodyHtml = true;

                                    // The sender child supplies the email and name for Sender,
                                    // which is also used as From.
                                    XmlNode s = action.ChildNode("sender");

                                    m.Sender = new MailAddress(s.GetString("email"), s.GetString("name"));
                                    m.From = m.Sender;

                                    // AddRecipients skips invalid addresses, so these counts can
                                    // be zero even when to, cc or bcc elements exist.
                                    AddRecipients(m.To, action.ChildNode("to"));
                                    AddRecipients(m.CC, action.ChildNode("cc"));
                                    AddRecipients(m.Bcc, action.ChildNode("bcc"));

                                    // Without any recipient no mail is built; the else branch
                                    // records send=false with a fixed message.
                                    if (m.To.Count > 0 || m.CC.Count > 0 || m.Bcc.Count > 0)
                                    {
                                        StringBuilder email = new StringBuilder();

                                        // Opening line with the form Id, the date written out in
                                        // the current culture, and the time as HH:mm:ss.
                                        email.AppendFormat("<p>Formulier {0} verstuurd op {1} om {2}.</p>", Id, DateTime.Now.ToString("dddd d MMMM yyyy"), DateTime.Now.ToString("HH:mm:ss"));

                                        email.Append("<table>");
                                        email.Append("<tbody>");

                                        email.Append("<tr>");
                                        // The first table row is the client address from the
                                        // current HTTP request, so this path needs a request
                                        // context.
                                        email.AppendFormat("<td>ip</td><td>:</td><td>{0}</td>", HttpContext.Current.Request.UserHostAddress);
                                        email.Append("</tr>");

                                        // Values are read back from the document, so the mail
                                        // shows them as IsNodeValid left them, for example a valid
                                        // email lowercased.
                                        foreach (XmlNode f in Xml.GetNodeList("/validator/field"))
                                        {
                                            string n = f.GetString("id");
                                            string nodeValue = null;

                                            XmlNode value = f.ChildNode("value");

                                            if (value != null && !string.IsNullOrEmpty(value.InnerText))
                                            {
                                                // Values are trimmed and HTML encoded, then line
                                                // breaks become br tags; an empty or missing value
                                                // leaves the cell empty.
                                                nodeValue = HttpUtility.HtmlEncode(value.InnerText.Trim()).Replace(Environment.NewLine, "<br />");
                                            }

                                            email.Append("<tr>");
                                            email.AppendFormat("<td>{0}</td><td>:</td><td>{1}</td>", n, nodeValue);
                                            email.Append("</tr>");
                                        }

                                        email.Append("</tbody>");
                                        email.Append("</table>");

                                        m.Body = email.ToString();

                                        // The whole rule document, including the markers written
                                        // so far, is attached as formulier.xml in UTF-8. Sending
                                        // happens inside this using block because the attachment
                                        // reads from the stream, which is closed when the block
                                        // ends.
                                        using (MemoryStream stream = new MemoryStream(new UTF8Encoding().GetBytes(Xml.Xml.OuterXml)))
                                        {
                                            m.Attachments.Add(new Attachment(stream, "formulier.xml"));

                                            string server = null;

                                            try
                                            {
                                                // The SMTP host comes from the network element under
                                                // mailSettings in web.config; any error reading it
                                                // is ignored and leaves server null.
                                                XmlManager mail = new XmlManager(new FileInfo(HttpContext.Current.Server.MapPath("~/web.config")));
                                                server = mail.GetAttributeValue("/configuration/system.net/mailSettings/smtp/network", "host");
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                // Falls back to a local SMTP server when no host was
                                                // configured.
                                                if (string.IsNullOrEmpty(server))
                                                {
                                                    server = "localhost";
                                                }

                                                using (SmtpClient smtp = new SmtpClient(server))
                                                {
                                                    smtp.Send(m);
                                                }

                                                // Marked as sent only after Send returned without
                                                // throwing.
                                                Xml.GetNode("/validator").AddAttribute("send", "true");
                                            }
                                            catch (Exception e)
                                            {
                                                // A send failure does not change the return value;
                                                // it is recorded as send=false plus an exception
                                                // element holding the message.
                                                Xml.GetNode("/validator").AddAttribute("send", "false");
                                                Xml.CreateLast("/validator", "exception").CreateCData(Xml, e.Message);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Xml.GetNode("/validator").AddAttribute("send", "false");
                                        Xml.CreateLast("/validator", "exception").CreateCData(Xml, "Geen ontvangers");
                                    }
                                }

                                break;

                            case "cs":

                                string method = action.GetString("method");

                                if (!string.IsNullOrEmpty(method))
                                {
                                    // The last dot separates class from method:
                                    // "Forms.Contact.Save" gives class "Forms.Contact" and method
                                    // "Save".
                                    string classValue = method.Substring(0, method.LastIndexOf("."));
                                    method = method.Substring(classValue.Length + 1);

                                    // The class is looked up only in the App_Code assembly.
                                    System.Reflection.Assembly assembly = System.Reflection.Assembly.Load("App_Code");
                                    Type type = assembly.GetType(classValue);

                                    try
                                    {
                                        // The rule document is passed as the only argument, so the
                                        // method can read the normalized values and write into the
                                        // same document.
                                        object result = type.InvokeMember(method, System.Reflection.BindingFlags.InvokeMethod, null, type, new object[] { Xml });

                                        // A string result is kept as an exception element; other
                                        // results are ignored.
                                        if (result != null && result.GetType() == typeof(string))
                                        {
                                            Xml.CreateLast("/validator", "exception").CreateCData(Xml, (string)result);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Builds one text from the source, stack trace and message
                                        // of the exception and then of each inner exception in
                                        // turn, outermost first.
                                        string exception = e.Source + " " + e.StackTrace + ", " + e.Message;

                                        while (e.InnerException != null)
                                        {
                                            e = e.InnerException;
                                            exception = exception + e.Source + " " + e.StackTrace + ", " + e.Message;
                                        }

                                        // A failed call is recorded the same way as a failed mail.
                                        Xml.GetNode("/validator").AddAttribute("send", "false");
                                        Xml.CreateLast("/validator", "exception").CreateCData(Xml, exception);
                                    }
                                }

                                break;
                        }
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Adds one address per child of n, read from its email and name attributes; a child whose
        /// address MailAddress rejects is skipped silently, and a null n adds nothing.
        /// </summary>
        private void AddRecipients(MailAddressCollection c, XmlNode n)
        {
            if (n != null)
            {
                foreach (XmlNode r in n.ChildNodes)
                {
                    try
                    {
                        string email = r.GetString("email");
                        string name = r.GetString("name");

                        c.Add(new MailAddress(email, name));
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Checks one field element against its validator children and writes a valid attribute on
        /// each failing rule and on the field. It stores the trimmed, possibly reformatted value
        /// back as CDATA and returns false if any rule fails, if bot is set and the field has a
        /// rule, or if the value is missing.
        /// </summary>
        private bool IsNodeValid(XmlNode node, bool bot)
        {
            bool valid = true;

            // IsValid created this value child; InnerText joins its text and CDATA content.
            string value = node.ChildNode("value").InnerText;

            if (value == null)
            {
                XmlNode exception = node.CreateLast(Xml, "exception");
                exception.AddAttribute("type", "key_null");
                exception.AddAttribute("message", "Dit veld is niet gevonden.");

                valid = false;
            }
            else
            {
                // The rules below see the trimmed value, and the trimmed value is what gets stored
                // back.
                value = value.Trim();
            }

            // Rules run in document order, and each sees the value as earlier rules left it; after
            // an email rule, for example, a later rule compares the lowercased text.
            foreach (XmlNode v in node.ChildNodes)
            {
                if (v.Name == "validator")
                {
                    string type = v.GetString("type");
                    string message = v.GetString("message");
                    string defaultValue = v.GetString("default");

                    // Under the bot flag every rule fails without looking at the value.
                    if (bot)
                    {
                        v.AddAttribute("valid", "false");
                        valid = false;
                    }
                    else
                    {
                        switch (type)
                        {
                            case "required":

                                // Fails on an empty value, and also when the value equals the
                                // default attribute ignoring case, so placeholder text counts as
                                // empty: with default "Name", the value "name" fails.
                                if (string.IsNullOrEmpty(value))
                                {
                                    v.AddAttribute("valid", "false");
                                    valid = false;
                                }
                                else if (!string.IsNullOrEmpty(defaultValue) && value.ToLower() == defaultValue.ToLower())
                                {
                                    v.AddAttribute("valid", "false");
                                    valid = false;
                                }

                                break;

                            case "email":

                                // Every type except required lets an empty value pass.
                                if (!string.IsNullOrEmpty(value))
                                {
                                    if (!Email(value))
                                    {
                                        v.AddAttribute("valid", "false");
                                        valid = false;
                                    }
                                    else
                                    {
                                        // A valid address is stored lowercased.
                                        value = value.ToLower();
                                    }
                                }

                                break;

                            case "date":

                                if (!string.IsNullOrEmpty(value))
                                {
                                    // date and datetime accept whatever DateTimeManager.Parse
                                    // accepts and store the result in one fixed format.
                                    DateTime? date = DateTimeManager.Parse(value);

                                    if (date == null)
                                    {
                                        v.AddAttribute("valid", "false");
                                        valid = false;
                                    }
                                    else
                                    {
                                        // Stored as two-digit day, two-digit month and four-digit
                                        // year, separated by hyphens.
                                        value = ((DateTime)date).ToString("dd-MM-yyyy");
                                    }
                                }
                                break;

                            case "datetime":

                                if (!string.IsNullOrEmpty(value))
                                {
                                    DateTime? date = DateTimeManager.Parse(value);

                                    if (date == null)
                                    {
                                        v.AddAttribute("valid", "false");
                                        valid = false;
                                    }
                                    else
                                    {
                                        // Same as date, followed by a 24-hour time.
                                        value = ((DateTime)date).ToString("dd-MM-yyyy HH:mm:ss");
                                    }
                                }

                                break;

                            case "int":

                                if (!string.IsNullOrEmpty(value))
                                {
                                    int i;

                                    // Checked only and never rewritten: "12a" fails, while "012"
                                    // passes and stays "012".
                                    if (!int.TryParse(value, out i))
                                    {
                                        v.AddAttribute("valid", "false");
                                        valid = false;
                                    }
                                }

                                break;

                            case "double":
                            case "decimal":

                                if (!string.IsNullOrEmpty(value))
                                {
                                    decimal d;

                                    // Dots become commas before parsing with the comma culture
                                    // nl-NL, so "12.50" reads as 12.50 on any server; it is
                                    // stored in the current culture, "12,50" under nl-NL.
                                    if (!decimal.TryParse(value.Replace(".", ","), NumberStyles.Number, new CultureInfo("nl-NL"), out d))
                                    {
                                        v.AddAttribute("valid", "false");
                                        valid = false;
                                    }
                                    else
                                    {
                                        value = d.ToString();
                                    }
                                }

                                break;

                            default:

                                // An unknown type attribute fails the field even when the value is
                                // empty, and adds an exception child to the rule itself.
                                v.AddAttribute("valid", "false");

                                XmlNode exception = v.CreateLast(Xml, "exception");
                                exception.AddAttribute("type", "type_null");
                                exception.AddAttribute("message", "Onbekend type");

                                valid = false;

                                break;
                        }
                    }
                }
            }

            // Replaces the stored value with the trimmed and normalized one.
            XmlNode force = node.ChildNode("value");
            force.InnerXml = "";
            force.CreateCData(Xml, value);

            // Written on the field whether it passed or not.
            node.AddAttribute("valid", valid ? "true" : "false");

            return valid;
        }

        /// <summary>
        /// Returns false for null or empty input; otherwise the whole string must match the
        /// pattern.
        /// </summary>
        public static bool Email(string mail)
        {
            if (string.IsNullOrEmpty(mail))
            {
                return false;
            }
            else
            {
                Regex e = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
                return e.IsMatch(mail);
            }
        }

        /// <summary>
        /// Returns false for null or empty input.
        /// </summary>
        public static bool Phone(string phone)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return false;
            }
            else
            {
                // Allows an optional leading group such as "(+12)", then any mix of digits,
                // spaces, underscores, hyphens and parentheses; "(+12) 345-678" matches and any
                // letter fails.
                Regex r = new Regex(@"^(\(?\+?[0-9]*\)?)?[0-9_\- \(\)]*$");
                return r.IsMatch(phone);
            }
        }

        #endregion Methods
    }
}
