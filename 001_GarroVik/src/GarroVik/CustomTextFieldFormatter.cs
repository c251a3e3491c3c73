/*
 * Text field formatter that passes strings through unchanged and can limit their length during
 * editing. On every edit it first raises Editing with the proposed text. An over-long proposal is
 * then rejected and its truncation offered as the replacement. Otherwise
 * IsPartialStringValidEvent, when attached, decides acceptance and may supply a replacement
 * string.
 */
using System;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class CustomTextFieldFormatter : NSFormatter
    {


        private readonly int _maxLength;

        public delegate bool IsPartialStringValidHander(string partialString, out string newString);

        public event IsPartialStringValidHander IsPartialStringValidEvent;

        public event EventHandler<string> Editing;

        public CustomTextFieldFormatter(int maxLength)
        {
            _maxLength = maxLength;
        }

        public override string StringFor(NSObject value)
        {
            return value == null ? "" : value.ToString();
        }

        public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            // Returns the typed text itself as an NSString object value and never reports a parse
            // error.
            obj = (NSString)str;
            error = (NSString)"";
            return true;
        }

        public override bool IsPartialStringValid(string partialString, out string newString, out NSString error)
        {
            newString = "";
            error = (NSString)"";
            Editing?.Invoke(this, partialString);
            // A maxLength of 0 or less disables the limit. With maxLength 5, "abcdefg" is rejected
            // and "abcde" is offered as the replacement text.
            if (_maxLength > 0 && partialString.Length > _maxLength)
            {
                newString = partialString.Substring(0, _maxLength);
                return false;
            }
            // With no handler attached, every string within the limit is accepted.
            return IsPartialStringValidEvent == null || IsPartialStringValidEvent(partialString, out newString);
        }

    }
}
