/*
 * Holds an id with either a value or a path and description. It is an NSObject so the Export
 * attributes make Value and Path visible to the Objective-C runtime under those names.
 */
using Foundation;
using GarroVik;

namespace GarroVik
{
    public class TBExpression : NSObject
    {
        int _id;       
        string _value;
        string _path;
        string _description;

        public int ID { get { return _id; } set { _id = value; } }

        [Export("Value")]
        public string Value { get { return _value; } set { _value = value; } }

        [Export("Path")]
        public string Path { get { return _path; } set { _path = value; } }

        public string Description { get { return _description; } set { _description = value; } }

        public TBExpression(int id, string value)
        {
            ID = id;

            Value = value;
        }

        /// <summary>
        /// This constructor leaves Value null, and the other one leaves Path and Description null.
        /// </summary>
        public TBExpression(int id, string path, string description)
        {
            ID = id;
            Path = path;
            Description = description;
        }
    }
}
