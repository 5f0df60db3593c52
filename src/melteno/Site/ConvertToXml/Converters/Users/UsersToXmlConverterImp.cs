/*
 * Produces an XDocument with a "users" root holding one "user" element per user, whose child
 * elements carry the user's fields. Dates are written with the invariant culture, so the output
 * does not depend on the server's locale; a missing UpdatedOn or DeletedOn becomes an empty
 * element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using melteno.sdk.Models;

namespace Melteno.Site.ConvertToXml.Converters.Users
{
    public class UsersToXmlConverterImp : UsersToXmlConverter
    {
        public XDocument Convert(IEnumerable<UserDto> users)
        {
            XDocument xDoc = new XDocument();
            XElement root = new XElement("users");

            // A null users collection throws here, while an empty one gives an empty "users" root.
            foreach (UserDto user in users)
            {
                AddUserXmlToResponse(user, root);
            }

            xDoc.Add(root);

            return xDoc;
        }

        private static void AddUserXmlToResponse(UserDto user, XElement root)
        {
            string modifiedOn = GetDateStringForNullable(user.UpdatedOn);
            string deletedOn = GetDateStringForNullable(user.DeletedOn);

            var xUser = new XElement("user",
                new XElement("CreatedOn", user.CreatedOn?.ToString(CultureInfo.InvariantCulture)),
                new XElement("Id", user.Id),
                new XElement("DeletedOn", deletedOn),
                new XElement("Email", user.Email),
                new XElement("Firstname", user.Firstname),
                new XElement("IsDeleted", user.IsDeleted),
                new XElement("Lastname", user.Lastname),
                new XElement("UpdatedOn", modifiedOn));

            root.Add(xUser);
        }

        private static string GetDateStringForNullable(DateTime? dateTime)
        {
            return dateTime?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
