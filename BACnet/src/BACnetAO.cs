/*
 * Holds one analog output object: each instance adds a row to a data table shared by every analog
 * output, appends its property identifiers to an outgoing buffer after the ones the base class
 * writes, and supplies row values and a present value with its unit text for display. There are
 * two property lists, a full one and a shorter refresh one. The caller's buffer must have room for
 * every byte both the base and this class append.
 */
using System;
using System.Data.SqlClient;

namespace BACnet
{
    public class BACnetAO : BACnetObject
    {
        /// <summary>
        /// A single table serves all instances, so rows from every device build up here until Clear
        /// empties them all at once.
        /// </summary>
        private static BACnetDataSet.AODataTable table;

        public BACnetDataSet.AORow data;

        static BACnetAO()
        {
            table = new BACnetDataSet.AODataTable();
        }

        public static void Clear()
        {
            table.Clear();
        }

        /// <summary>
        /// The base constructor runs before this body, so obj_data.ID is already set when the new
        /// row is linked to its owning object record and added to the shared table.
        /// </summary>
        public BACnetAO(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_ANALOG_OUTPUT, inst, dev)
        {
            data = table.NewAORow();
            data.ParentObject = obj_data.ID;
            table.AddAORow(data);
        }

        /// <summary>
        /// The base identifiers come first, then twelve more, each written as an enumerated value
        /// under context tag 0. Each encoder call returns the bytes it wrote, which moves index on
        /// to the next free byte. For example, if the base leaves index at 20 and each encoding
        /// takes 2 bytes, the method returns 44.
        /// </summary>
        public override unsafe int EncodeReadAllProperties(ref byte[] BIPbuff, int index)
        {
            index = base.EncodeReadAllProperties(ref BIPbuff, index);
            // Pinning keeps the pointer valid while bytes are written; &buff[index] is the current
            // write position.
            fixed (byte* buff = BIPbuff)
            {
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_DEVICE_TYPE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_UNITS);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_MIN_PRES_VALUE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_MAX_PRES_VALUE);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RESOLUTION);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_PRIORITY_ARRAY);
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_RELINQUISH_DEFAULT);
            }

            return index;
        }

        /// <summary>
        /// Uses the same layout as the full list but carries only six of its identifiers, leaving
        /// out device type, the limits, resolution, priority array and relinquish default.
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
                index += Bacdcode.encode_context_enumerated(&buff[index], 0, (uint)BACNET_PROPERTY_ID.PROP_UNITS);
            }

            return index;
        }

        // FOR UI display
        public override object[] GetObjectData()
        {
            // The column order here matches the date and time value classes, so a shared grid can
            // show any of them; column 3 is the raw present value.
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
            // Adds the unit text after a space: 21.5 with a Units code whose text is "V" gives
            // "21.5 V". An unknown code yields an empty text, so the result is "21.5 " with a
            // trailing space.
            return val.ToString() + " " + BACnet.Name.GetUnitText(data.Units);
        }
    }
}
