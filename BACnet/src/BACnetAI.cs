/*
 * Models an analog input object of a device. Each instance pairs the shared object row, made by
 * the base constructor, with its own row in a static analog-input table, and links the two through
 * ParentObject. It extends the base property lists with analog-input identifiers. It also fills
 * the eight-slot summary used for display and formats the present value with its unit name
 * appended.
 */
using System;

namespace BACnet
{
    public class BACnetAI : BACnetObject
    {
        /// <summary>
        /// One table is shared by every analog input of every device. Rows stay in it until Clear
        /// empties it, usually through BACnetObject.Clear.
        /// </summary>
        static BACnetDataSet.AIDataTable table;
        public BACnetDataSet.AIRow data; //database for Analog Input table

        static BACnetAI()
        {
            table = new BACnetDataSet.AIDataTable();
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetAI(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_ANALOG_INPUT, inst, dev)
        {
            // The base constructor has already run and added the object row, so obj_data.ID is set
            // by the time it is copied into ParentObject.
            data = table.NewAIRow();
            data.ParentObject = obj_data.ID;

            table.AddAIRow(data);
        }

        //encodes properties to be read by read all
        public override int EncodeReadAllProperties(ref byte[] BIPbuff, int index)
        {
            // The base writes Name and Description first, and these identifiers follow. Each call
            // returns the bytes it wrote, so index ends at the next free byte. Nothing checks
            // BIPbuff's length, so the caller must size it.
            index = base.EncodeReadAllProperties(ref BIPbuff, index);
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_DEVICE_TYPE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_UPDATE_INTERVAL);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_UNITS);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_MIN_PRES_VALUE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_MAX_PRES_VALUE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_RESOLUTION);
                }
                return index;
            }
        }

        //encodes properties to be refreshed later
        public override int EncodeReadRefreshProperties(ref byte[] BIPbuff, int index)
        {
            index = base.EncodeReadRefreshProperties(ref BIPbuff, index);
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    // This is a subset of the read-all list: the changing values plus units, with
                    // no limits or resolution.
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_UNITS);
                }
                return index;
            }
        }

        public override object[] GetObjectData()
        {
            // The slot order is fixed: type, instance, name, present value, description, status
            // flags, reliability, out of service. Callers read the slots by position.
            object[] temp = new object[8];
            temp[0] = obj_data.Type;
            temp[1] = obj_data.Instance;
            temp[2] = obj_data.Name;
            temp[3] = data.Present_Value;
            temp[4] = obj_data.Description;
            temp[5] = data.Status_Flags;
            temp[6] = data.Reliability;
            temp[7] = data.Out_Of_Service;
            return temp;
        }

        //formats display
        public override object PresentValueFormat(object val)
        {
            // For a value of 21.5 this returns "21.5", a space and the unit name looked up from
            // the row's Units. A null val throws NullReferenceException.
            return val.ToString() + " " + BACnet.Name.GetUnitText(data.Units);
        }
    }
}
