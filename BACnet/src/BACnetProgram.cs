/*
 * Models a program object whose source text is fetched from the device in 256-byte blocks. Each
 * instance adds a row to a static program table linked to the base object row, and it extends the
 * read lists with program identifiers. EncodeReadSource asks for the block that follows what
 * Source already holds. DecodeReadProgramSource appends a reply block only when it is that next
 * block, so alternating calls build the text in order.
 */
using System;
using System.Text;

namespace BACnet
{
    public class BACnetProgram : BACnetObject
    {
        /// <summary>
        /// This table is shared by all program objects and is emptied by Clear.
        /// </summary>
        static BACnetDataSet.ProgramDataTable table;
        public BACnetDataSet.ProgramRow data; //database for programs in program table

        static BACnetProgram()
        {
            table = new BACnetDataSet.ProgramDataTable();
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetProgram(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_PROGRAM, inst, dev)
        {
            // The base constructor has already added the object row, so its ID is valid for the
            // link.
            data = table.NewProgramRow();
            data.ParentObject = obj_data.ID;

            table.AddProgramRow(data);
        }

        //encodes all properties to be read by read all
        public override int EncodeReadAllProperties(ref byte[] BIPbuff, int index)
        {
            index = base.EncodeReadAllProperties(ref BIPbuff, index);
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PROGRAM_STATE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PROGRAM_CHANGE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PROGRAM_LOCATION);
                    // Program location is followed by array index 0 under context tag 1. Index 0
                    // asks for the element count, not an element.
                    index += Bacdcode.encode_context_unsigned(&pbuffer[index], 1, 0);
                }
                return index;
            }
        }

        //encodes all properties to be refreshed
        public override int EncodeReadRefreshProperties(ref byte[] BIPbuff, int index)
        {
            index = base.EncodeReadRefreshProperties(ref BIPbuff, index);
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PROGRAM_STATE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_STATUS_FLAGS);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_RELIABILITY);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PROGRAM_LOCATION);
                    // The refresh list keeps the same location request with index 0. It drops
                    // program change and adds nothing new.
                    index += Bacdcode.encode_context_unsigned(&pbuffer[index], 1, 0);
                }
                return index;
            }
        }

        //encodes program source to be read: the next block of 256 bytes
        public int EncodeReadSource(ref byte[] BIPbuff, int index)
        {
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_PROGRAM_LOCATION);
                    // The block number is one past the completed 256-character blocks. An empty
                    // Source asks for 1, and a Source of 256 or 300 characters asks for 2.
                    index += Bacdcode.encode_context_unsigned(&pbuffer[index], 1, (uint)(data.Source.Length / 256 + 1));
                }
            }
            return index;
        }

        //decodes program source
        public int DecodeReadProgramSource(byte[] BIPbuff, int index)
        {
            uint len_value_type = 0;
            uint propertyID;
            byte tag_number;
            byte[] bytes = new byte[256];
            uint index_num;
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    // Here the property identifier is under context tag 1, not the tag 2 used in
                    // the read-all decoder.
                    if ((index += (int)Bacdcode.decode_context_enumerated(&pbuffer[index], 1, &propertyID)) >= 0)
                    {
                        if (propertyID == (uint)BACNET_PROPERTY_ID.PROP_PROGRAM_LOCATION)
                        {
                            index += (int)Bacdcode.decode_tag_number_and_value(&pbuffer[index], &tag_number,
                                &len_value_type);
                            if (tag_number == (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_UNSIGNED_INT)
                            {
                                // index_num is the block number that the reply carries.
                                index += (int)Bacdcode.decode_unsigned(&pbuffer[index], len_value_type, &index_num);
                                // The post-increment moves index past this byte whether or not it
                                // is opening tag 3.
                                if (Bacdcode.decode_is_opening_tag_number(&pbuffer[index++], 3))
                                {
                                    index += (int)Bacdcode.decode_tag_number_and_value(&pbuffer[index], &tag_number,
                                        &len_value_type);
                                    if (index_num != 0xFFFFFFFF && tag_number == (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_OCTET_STRING)
                                    {
                                        // Copying is clamped to the 256-byte work buffer, so at
                                        // most one block is taken per reply.
                                        if (len_value_type > 256)
                                            len_value_type = 256;
                                        // A block that would run past the received buffer is
                                        // dropped, and index is returned where it is.
                                        if (index + len_value_type > BIPbuff.Length)
                                            return index;
                                        index += (int)Bacdcode.decode_octet_string(&pbuffer[index], len_value_type, bytes);
                                        // A block is appended only if it is the next one. Block 2
                                        // needs Source to hold exactly 256 characters, so a
                                        // repeated or out-of-order block is ignored. For block 0
                                        // the uint product wraps to a value no length reaches.
                                        if (this.data.Source.Length == (index_num - 1) * 256)
                                        {
                                            this.data.Source += Encoding.UTF8.GetString(bytes, 0, (int)len_value_type);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return index;
        }

        //encodes a property to be written
        public override int EncodeWriteProperty(ref byte[] BIPbuff, int index, BACNET_PROPERTY_ID prop_id, object val)
        {
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    switch (prop_id)
                    {
                        case BACNET_PROPERTY_ID.PROP_PROGRAM_CHANGE:
                            // val must be a boxed byte for the unboxing cast. Every other property
                            // goes to the base encoder.
                            index += Bacdcode.encode_application_enumerated(&pbuffer[index], (byte)val);
                            break;
                        default:
                            index = base.EncodeWriteProperty(ref BIPbuff, index, prop_id, val);
                            break;
                    }
                    return index;
                }
            }
        }

        public override object[] GetObjectData()
        {
            // Slot 3 holds Program_State rather than a present value. The other slots match the
            // input objects.
            object[] temp = new object[8];
            temp[0] = obj_data.Type;
            temp[1] = obj_data.Instance;
            temp[2] = obj_data.Name;
            temp[3] = data.Program_State;
            temp[4] = obj_data.Description;
            temp[5] = data.Status_Flags;
            temp[6] = data.Reliability;
            temp[7] = data.Out_Of_Service;
            return temp;
        }

        //formats the value display
        public override object PresentValueFormat(object val)
        {
           // val must be a boxed byte. It is used directly as the position in the program-state
           // name table.
           return BACnet.Name.BACNET_PROGRAM_STATE[(byte)val];
        }
    }
}
