/*
 * Models a binary input object. Like the other object types, it adds a row to a static
 * binary-input table linked to the base object row, and it appends its own identifiers to the base
 * read lists. Unlike the analog input, it also encodes written values for its own properties.
 * Writes for name, description and out-of-service fall through to the base class. Present values
 * are shown using the row's active and inactive texts when those are set.
 */
using System;

namespace BACnet
{
    public class BACnetBI : BACnetObject
    {
        /// <summary>
        /// This table is public and static, so every binary input across all devices shares it and
        /// outside code can reach its rows directly.
        /// </summary>
        public static BACnetDataSet.BIDataTable table; //database for binary input table
        public BACnetDataSet.BIRow data;

        static BACnetBI()
        {
            table = new BACnetDataSet.BIDataTable();
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetBI(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_BINARY_INPUT, inst, dev)
        {
            // The row is linked to the object row through the ID that the base constructor has
            // already assigned and added.
            data = table.NewBIRow();
            data.ParentObject = obj_data.ID;

            table.AddBIRow(data);
        }

        //encodes properties to be read by read all
        public override int EncodeReadAllProperties(ref byte[] BIPbuff, int index)
        {
            // The base identifiers come first. Then come the standard binary-input properties,
            // followed by the range-value and resistance identifiers, which are read only here and
            // not on refresh.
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
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_POLARITY);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_INACTIVE_TEXT);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_ACTIVE_TEXT);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_BELOW_500);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_500_1500);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_1500_2500);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_2500_3500);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_ABOVE_3500);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_BI_PRESENT_RESISTANCE);
                }
                return index;
            }
        }

        //encodes properties to be refreshed later
        public override int EncodeReadRefreshProperties(ref byte[] BIPbuff, int index)
        {
            // The refresh list leaves out polarity, the range values and resistance. It keeps
            // status, the value and both texts, so a changed text still reaches the display.
            index = base.EncodeReadRefreshProperties(ref BIPbuff, index);
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PRESENT_VALUE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_EVENT_STATE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_INACTIVE_TEXT);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_ACTIVE_TEXT);
                }
                return index;
            }
        }

        //encodes property to be written
        public override int EncodeWriteProperty(ref byte[] BIPbuff, int index, BACNET_PROPERTY_ID prop_id, object val)
        {
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    // Each case encodes only the value, as an application-tagged item, at index.
                    // The returned index is the position after it.
                    uint encoded_value;
                    switch (prop_id)
                    {
                        case BACNET_PROPERTY_ID.PROP_POLARITY:
                        case BACNET_PROPERTY_ID.PROP_PRESENT_VALUE:
                            // A boolean becomes enumerated 0 or 1: false gives 0 and true gives 1.
                            // val must be a boxed bool or the unboxing cast throws.
                            encoded_value = 0;
                            if ((bool)val)
                                encoded_value=1;
                            index += Bacdcode.encode_application_enumerated(&pbuffer[index], encoded_value);
                            break;

                        case BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_BELOW_500:
                        case BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_500_1500:
                        case BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_1500_2500:
                        case BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_2500_3500:
                        case BACNET_PROPERTY_ID.PROP_BI_VALUE_4_RANGE_ABOVE_3500:
                            // Unboxing with (byte) needs val to be a boxed byte exactly. A boxed
                            // int with the same number throws InvalidCastException.
                            index += Bacdcode.encode_application_enumerated(&pbuffer[index], (byte)val);
                            break;

                        case BACNET_PROPERTY_ID.PROP_ACTIVE_TEXT:
                        case BACNET_PROPERTY_ID.PROP_DEVICE_TYPE:
                        case BACNET_PROPERTY_ID.PROP_INACTIVE_TEXT:
                            // val must be a string. Device type shares this text encoding with the
                            // two state texts.
                            index += Bacdcode.encode_application_character_string(&pbuffer[index], (string)val);
                            break;

                        case BACNET_PROPERTY_ID.PROP_BI_PRESENT_RESISTANCE:
                            // The value must be a boxed uint. Any other numeric type fails the
                            // unboxing cast.
                            index += Bacdcode.encode_application_unsigned(&pbuffer[index], (uint)val);
                            break;

                        default:
                            // Name, description and out-of-service are handled by the base class.
                            // For any other identifier the base writes nothing and index comes
                            // back unchanged.
                            index = base.EncodeWriteProperty(ref BIPbuff, index, prop_id, val);
                            break;
                    }
                }
                return index;
            }
        }

        public override object[] GetObjectData()
        {
            // This uses the same slot layout as the analog input, so both can feed the same
            // display.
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

        //formats the value display
        public override object PresentValueFormat(object val)
        {
            // These defaults apply when the row's text is null or empty. A row with Active_Text
            // "On" and Inactive_Text empty shows "On" or "INACTIVE".
            string strInActive = "INACTIVE";
            string strActive = "ACTIVE";
            if (data.Inactive_Text != null && data.Inactive_Text != "")
                strInActive = data.Inactive_Text;
            if (data.Active_Text != null && data.Active_Text != "")
                strActive = data.Active_Text;
            // val must be a boxed bool, or the cast throws.
            return (bool)val ? strActive : strInActive;
        }
    }
}
