namespace GarroVik
{
    /**
    * Class representing one diff operation.
    */
    public class Diff
    {
        /**
        * The string representation of the data.
        */
        public string text;

        /**
        * One of: INSERT, DELETE or EQUAL.
        */
        public Operation operation;

        /**
        * Constructor.  Initializes the diff with the provided values.
        * @param operation One of INSERT, DELETE or EQUAL.
        * @param text The string being inserted, deleted, or equated.
        */
        public Diff(Operation operation, string text)
        {
            // Construct a diff with the specified operation and text.
            this.operation = operation;
            this.text = text;
        }

        /**
        * Display a human-readable version of this Diff.
        * @return text version.
        */
        public override string ToString()
        {
            // Newlines are shown as ¶ so the output stays on one line. text must not be null here.
            string prettyText = this.text.Replace('\n', '¶');
            return "Diff(" + this.operation + ",\"" + prettyText + "\")";
        }

        /**
        * Is this Diff equivalent to another Diff?
        * @param d Another Diff to compare against.
        * @return true or false.
        */
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (null == obj)
            {
                return false;
            }

            // If parameter cannot be cast to Diff return false.
            Diff p = obj as Diff;
            // The cast to object makes this a plain reference check, so no == overload is called.
            if ((object)p == null)
            {
                return false;
            }
            return p.operation == this.operation && p.text == this.text;
        }
        public bool Equals(Diff obj)
        {
            // If parameter is null return false.
            if (null == obj)
            {
                return false;
            }

            return obj.operation == this.operation && obj.text == this.text;
        }
        public override int GetHashCode()
        {
            // Built from the same two fields as Equals, so equal diffs get equal hash codes.
            return this.text.GetHashCode() ^ this.operation.GetHashCode();
        }
    };
}
