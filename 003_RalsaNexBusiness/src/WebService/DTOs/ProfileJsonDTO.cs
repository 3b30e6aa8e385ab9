/*
 * Holds a profile's prescriptions and a free-form optional map. The map is kept in step with a
 * JSON text form, so whichever setter runs first fills in the other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.fastJson;


namespace RalsaNexBusiness.WebService.DTOs
{
    [Serializable]
    public class ProfileJsonDTO
    {
        private Dictionary<string, object> _optional;
        private string _optionalString;
        public ProfileJsonDTO() {}

        public Prescription[] prescriptions { get; set; }

        public IEnumerable<Prescription> GetPrescriptions()
        {
            return prescriptions;
        }

        public Dictionary<string, object> optional
        {
            get { return _optional; }
            set
            {
                _optional = value;
                // The text is built only when none exists yet, so a map set after optionalString
                // keeps the earlier text. Values go in as text with quotes and backslashes escaped,
                // so {a:1} becomes { "a":"1" }.
                if ((_optional != null) && (string.IsNullOrEmpty(_optionalString)))
                {
                    var builder = new StringBuilder();
                    foreach (var kvp in _optional)
                    {
                        builder.AppendFormat("\"{0}\":\"{1}\",", kvp.Key, Convert.ToString(kvp.Value).Replace("\\", "\\\\").Replace("\"", "\\\""));
                    }
                    if (builder.Length > 0)
                    {
                        // Drops the trailing comma. An empty map gives '{  }'.
                        builder.Remove(builder.Length - 1, 1);
                    }
                    this._optionalString = string.Format("{{ {0} }}", builder);
                }
            }
        }

        public string optionalString
        {
            get { return _optionalString; }
            set
            {
                _optionalString = value;
                // Parses only while the map is still null, so a map that was set first is never
                // replaced. Text made only of whitespace is skipped.
                if ((!string.IsNullOrEmpty(_optionalString)) && (_optionalString.Trim().Length > 0) && (_optional == null))
                {
                    // The cast assumes the text is a JSON object. A JSON array or plain value
                    // would make the cast throw.
                    this._optional = (Dictionary<string, object>)JSON.Instance.Parse(_optionalString);
                }
            }
        }
    }
}
