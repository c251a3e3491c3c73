/*
 * Holds one row of device information as an NSObject: a title and value text pair, a flag for
 * drawing a separator line, a flag marking a group entry, and a string index. The constructor
 * fills every field with a default. All properties pass straight through to their backing fields
 * with no validation.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Collections;

using Foundation;
using Microsoft.Win32;


using Mono.Zeroconf;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

using System.Runtime.CompilerServices;
using Ude;
using System.Runtime.Serialization.Json;

namespace GarroVik
{
        public class AirDeviceInfo : NSObject
        {
            string m_strTitle;

            public string Title
            {
                get
                {
                    return m_strTitle;
                }
                set
                {
                    m_strTitle = value;
                }
            }


            string m_strValue;

            public string Value
            {
                get
                {
                    return m_strValue;
                }
                set
                {
                    m_strValue = value;
                }
            }

            private Boolean m_bDrawLine;

            public Boolean DrawLine
            {
                get
                {
                    return m_bDrawLine;
                }
                set
                {
                    m_bDrawLine = value;
                }
            }

            private string m_strIndex;

            public string Index
            {
                get
                {
                    return m_strIndex;
                }
                set
                {
                    m_strIndex = value;
                }
            }

            private Boolean m_isGroup;

            public Boolean IsGroup
            {
                get
                {
                    return m_isGroup;
                }
                set
                {
                    m_isGroup = value;
                }
            }

            public AirDeviceInfo()
                : base()
            {
                // Title and Value start as empty strings, not null, until a caller assigns them.
                Title = "";
                Value = "";
                // The index defaults to the current Unix time in milliseconds as decimal text, so
                // 1700000000000 becomes "1700000000000"; two instances created within the same
                // millisecond get equal indexes.
                Index = DateTimeHelper.CurrentUnixMilliseconds.ToString();
                IsGroup = false;
                DrawLine = false;
            }
        }
}
