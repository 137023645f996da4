/*
 * Holds one date value object: each instance adds a row to a data table shared by every date
 * value, appends property identifiers after the base class's, and shows its present value as a
 * short date. The full list adds the priority array and relinquish default to the five refresh
 * identifiers.
 */
using System;
using System.Data.SqlClient;

namespace BACnet
{
    public class BACnetDV : BACnetObject
    {
        /// <summary>
        /// This one table is shared by all instances; Clear removes every date value row at once,
        /// whichever device the row belongs to.
        /// </summary>
        private static BACnetDataSet.DVDataTable table;

        public BACnetDataSet.DVRow data;

        static BACnetDV()
        {
            table = new BACnetDataSet.DVDataTable();
        }

        public static void Clear()
        {
            table.Clear();
        }

        /// <summary>
        /// The base constructor has already run, so obj_data.ID is available to tie the row to its
        /// object record.
        /// </summary>
        public BACnetDV(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_DATE_VALUE, inst, dev)
        {
            data = table.NewDVRow();
            data.ParentObject = obj_data.ID;
            table.AddDVRow(data);
        }

        /// <summary>
        /// Each encoder call returns the bytes it wrote, and adding that to index keeps the
        /// identifiers back to back after the base ones. The full list is the five refresh
        /// identifiers plus the priority array and relinquish default.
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

        /// <summary>
        /// Appends the same identifiers as the full list without the priority array and relinquish
        /// default.
        /// </summary>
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
            // Uses the current culture's short date pattern. The value must be a boxed DateTime:
            // any other type throws InvalidCastException, and null throws NullReferenceException
            // on unboxing.
            return ((DateTime)val).ToString("d");
        }
    }
}
