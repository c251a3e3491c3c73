/*
 * Builds a contact photo URL from host, port, photo ID and token, using https when tls12 is true
 * and http otherwise, inserting each value as given.
 */
using SeldeVia;

using GarroVik;

namespace GarroVik
{
    class UrlContact
    {

        public static string GetAirPhoto(string ip, string port, string photoID, string token, bool tls12)
        {
            if (tls12)
                return string.Format("https://{0}:{1}{2}{3}?7bb={4}", ip, port, "/sdctl/contactsv2/photo/one/", photoID, token);
            return string.Format("http://{0}:{1}{2}{3}?7bb={4}", ip, port, "/sdctl/contactsv2/photo/one/", photoID, token);
        }
    }
}
