/*
 * A mutable record of a single address string, an array of address strings, a user name and
 * password, a client string, a JSON object, a feature type and a boolean state, of which only the
 * state and feature type are set by the constructor.
 */
using System;
using Newtonsoft.Json.Linq;
namespace GarroVik
{
    public class AirStreamServerNode
    {
        public string Uri { get; set; }
        public string[] Uris { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Client { get; set; }
        public JObject Data { get; set; }
        public AirFeatureTypeEnum Featuretype { get; set; }
        public bool State { get; set; }


        /// <summary>
        /// Only State and Featuretype are assigned here; Uri, Uris, the credentials, Client and
        /// Data stay null until set.
        /// </summary>
        public AirStreamServerNode(bool state, AirFeatureTypeEnum featuretyp)
        {
            State = state;

            Featuretype = featuretyp;
        }
        /// <summary>
        /// Joins all Uris with no separator; an unassigned Uris yields an empty string.
        /// </summary>
        public override string ToString()
        {
            var uriAll = "";
            foreach (var url in Uris ?? new string[0])
            {
                uriAll += url;
            }
            return uriAll;
        }
    }
}
