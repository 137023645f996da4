/*
 * Holds one time value object: instances share one row table, append property identifiers after
 * the base ones, and show the present value as a time. Two small holder types convert between
 * DateTime and separate time and date fields. Time keeps hundredths rather than milliseconds. Date
 * stores the year as an offset from 1900 and the weekday as 1 to 7. A round trip through
 * BACNET_TIME drops sub-hundredth precision and the date part.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;

namespace BACnet
{
    public class BACnetTV : BACnetObject
    {
        /// <summary>
        /// One table holds the rows of every instance, and Clear empties it for all of them.
        /// </summary>
        private static BACnetDataSet.TVDataTable table;

        public BACnetDataSet.TVRow data;

        static BACnetTV()
        {
            table = new BACnetDataSet.TVDataTable();
        }

        public static void Clear()
        {
            table.Clear();
        }

        /// <summary>
        /// The row's ParentObject comes from obj_data.ID, which the base constructor has set before
        /// this body runs.
        /// </summary>
        public BACnetTV(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_TIME_VALUE, inst, dev)
        {
            data = table.NewTVRow();
            data.ParentObject = obj_data.ID;
            table.AddTVRow(data);
        }

        /// <summary>
        /// Each encoder return value moves index on, so the identifiers follow the base ones with
        /// no gaps.
        /// </summary>
        public override unsafe int EncodeReadAllProperties(ref byte[] BIPbuff, int index)
        {
            index = base.EncodeReadAllProperties(ref BIPbuff, index);
            fixed (byte* buff = BIPbuff)
            {
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRIORITY_ARRAY);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELINQUISH_DEFAULT);
            }

            return index;
        }

        public override unsafe int EncodeReadRefreshProperties(ref byte[] BIPbuff, int index)
        {
            index = base.EncodeReadRefreshProperties(ref BIPbuff, index);
            fixed (byte* buff = BIPbuff)
            {
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
            }

            return index;
        }

        // FOR UI display
        public override object[] GetObjectData()
        {
            object[] result = new object[8];
            result[0] = obj_data.Type;
            result[1] = obj_data.Instance;
            result[2] = obj_data.Name;
            result[3] = data.Present_Value;
            result[4] = obj_data.Description;
            result[5] = data.Status_Flags;
            result[6] = data.Reliability;
            result[7] = data.Out_Of_Service;

            return result;
        }

        public override object PresentValueFormat(object val)
        {
            // Uses the current culture's long time pattern; the value must be a boxed DateTime, or
            // the cast throws.
            return ((DateTime)val).ToString("T");
        }
    }

    public class BACNET_TIME
    {
        public byte hour;
        public byte min;
        public byte sec;
        public byte hundredths;

        public BACNET_TIME()
        {
        }

        public BACNET_TIME(DateTime time)
        {
            this.hour = (byte)time.Hour;
            this.min = (byte)time.Minute;
            this.sec = (byte)time.Second;
            // Integer division truncates, so 987 ms is stored as 98 hundredths and 7 ms are lost.
            this.hundredths = (byte)(time.Millisecond / 10);
        }

        public DateTime Convert_to_datetime()
        {
            // Year, month and day are fixed at 1, so only the time of day means anything. 98
            // hundredths becomes 980 ms. A field outside DateTime's range, such as hour over 23,
            // minutes or seconds over 59, or hundredths over 99, throws
            // ArgumentOutOfRangeException.
            DateTime result = new DateTime(1, 1, 1, (int)hour, (int)min, (int)sec, (int)hundredths * 10);
            return result;
        }
    }

    public class BACNET_DATE
    {
        public ushort year;
        public byte month;
        public byte day;
        public byte wday;

        public BACNET_DATE()
        {
        }

        public BACNET_DATE(DateTime date)
        {
            // A year Y is stored as Y minus 1900, the offset form that Convert_to_datetime turns
            // back into a full year.
            this.year = (ushort)(date.Year - 1900);
            this.month = (byte)date.Month;
            this.day = (byte)date.Day;
            // DayOfWeek counts Sunday as 0 through Saturday as 6. Moving Sunday to 7 gives a
            // Monday-first range of 1 to 7: Wednesday stays 3 and Sunday becomes 7.
            this.wday = (byte)date.DayOfWeek;

            if (wday == 0)
                wday = 7;
        }

        // The year is an offset from 1900 below 256, as encode_bacnet_date takes it, else a full
        // year, as decode_date leaves it.
        public DateTime Convert_to_datetime()
        {
            // The weekday is not used here. A month or day outside the calendar's range throws
            // ArgumentOutOfRangeException.
            DateTime result = new DateTime(year < 256 ? year + 1900 : year, (int)month, (int)day);
            return result;
        }
    }
}
