/*
 * Forms the base of every object type: it holds the device link, the row in a static object table
 * shared by all types, and the timing that decides when a full re-read is due. Subclasses call the
 * base encoders first and then append their own identifiers. Reply decoding for name and
 * description happens here. Clear resets the shared table and every subtype's table together.
 */
using System;

namespace BACnet
{
    public class BACnetObject
    {
        /// <summary>
        /// This table is shared by all object types and devices. Each subtype row refers back to a
        /// row here through its ParentObject.
        /// </summary>
        public static BACnetDataSet.ObjectDataTable obj_table;
        /// <summary>
        /// lastUpdateAll starts at DateTime's default, so until the flag is first set false the
        /// interval check always sees a huge elapsed time.
        /// </summary>
        bool updateAllNeeded;
        DateTime lastUpdateAll;

        public BACnetDevice ParentDevice; //pointer to parent device

        public BACnetDataSet.ObjectRow obj_data; //database for all objects in object table

        static BACnetObject()
        {
            obj_table = new BACnetDataSet.ObjectDataTable();
        }

        public static void Clear()
        {
            // The object table is cleared first, then each subtype table, so no subtype row is
            // left pointing at a removed object row.
            obj_table.Clear();

            BACnetAI.Clear();
            BACnetAO.Clear();
            BACnetAV.Clear();
            BACnetBI.Clear();
            BACnetBO.Clear();
            BACnetBSV.Clear();
            BACnetBV.Clear();
            BACnetDV.Clear();
            BACnetIV.Clear();
            BACnetMSV.Clear();
            BACnetTV.Clear();
            BACnetProgram.Clear();
        }

        public BACnetObject(BACNET_OBJECT_TYPE type,uint inst, BACnetDevice dev)
        {
            ParentDevice = dev;

            obj_data = obj_table.NewObjectRow();
            // dev must not be null; its ID ties the row to its device.
            obj_data.ParentDevice = ParentDevice.ID;
            obj_data.Instance = inst;
            obj_data.Type = (ushort)type;
            
            // The row is added before any subclass constructor body runs, which lets those
            // constructors read obj_data.ID.
            obj_table.AddObjectRow(obj_data);
            this.updateAllNeeded = true;
        }

        public int ID
        {
            get { return obj_data.ID; }
        }

        public UInt32 Instance
        {
            get { return obj_data.Instance; }
            set { obj_data.Instance = value; }
        }

        public ushort Type
        {
            get { return obj_data.Type; }
        }

        public string Name
        {
            get { return obj_data.Name; }
        }

        public string Description
        {
            get { return obj_data.Description; }
        }

        public bool UpdateAllNeeded
        {
            get
            {
                // The getter has a side effect. With UpdateInterval 5000 and false set at time t,
                // a read at t+6000 ms turns the flag on, and it stays on until false is set again.
                if ((DateTime.Now - lastUpdateAll).TotalMilliseconds > BACnetDevice.UpdateInterval)
                {
                    updateAllNeeded = true;
                }
                return updateAllNeeded;
            }
            set
            {
                updateAllNeeded = value;
                // Only clearing the flag restarts the timer. Setting true leaves the old timestamp
                // in place.
                if (!updateAllNeeded)
                {
                    lastUpdateAll = DateTime.Now;
                }
            }
        }

        //encodes properties to be read by read all
        public virtual int EncodeReadAllProperties(ref byte[] BIPbuff,int index)
        {
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    // Each property identifier is written under context tag 0, the
                    // property-reference form used in a read-multiple request.
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_OBJECT_NAME);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_DESCRIPTION);
                }
            }
            return index;
        }

        //encodes properties to be refreshed
        public virtual int EncodeReadRefreshProperties(ref byte[] BIPbuff, int index)
        {
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_OBJECT_NAME);
                    index += Bacdcode.encode_context_enumerated(&pbuffer[index], (byte)0, (uint)BACNET_PROPERTY_ID.PROP_DESCRIPTION);
                }
            }
            return index;
        }

        //decodes read all properties
        public virtual int DecodeReadAllProperties(byte[] BIPbuff, int index)
        {
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    uint propertyID;
                    // The reply item starts with the property identifier under context tag 2,
                    // followed by opening tag 4 and the value.
                    index += Bacdcode.decode_context_enumerated(&pbuffer[index], 2, &propertyID);
                    // If opening tag 4 does not follow, for example because an array index sits
                    // between them, nothing more is read and index stays just past the identifier.
                    if (Bacdcode.decode_is_opening_tag_number(&pbuffer[index], 4))
                    {
                        // This skips the one-byte opening tag before the value's own tag header is
                        // read.
                        index++;
                        byte tag_number;
                        uint tag_len;
                        index += Bacdcode.decode_tag_number_and_value(&pbuffer[index], &tag_number, &tag_len);
                        // The buffer caps a decoded name or description at 512 characters. A
                        // longer value is rejected by the length checks below.
                        char[] name_text = new char[512];
                        switch ((BACNET_PROPERTY_ID)propertyID)
                        {
                            case BACNET_PROPERTY_ID.PROP_DESCRIPTION:
                                // On a wrong tag, an empty length, or a value running past the
                                // buffer, this returns with index just after the tag header. The
                                // value is left unread and the row unchanged.
                                if (tag_number != (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_CHARACTER_STRING
                                    || tag_len == 0 || tag_len > name_text.Length || index + tag_len > BIPbuff.Length)
                                {
                                    return index;
                                }
                                fixed (char* ptext = name_text)
                                {
                                    index += Bacdcode.decode_character_string(&pbuffer[index], tag_len, ptext);
                                }
                                // The encoded length includes one character-set byte, so only
                                // tag_len - 1 characters are kept. A tag_len of 6 gives 5
                                // characters.
                                this.obj_data.Description = new string(name_text,0,(int)tag_len-1);
                                break;
                            case BACNET_PROPERTY_ID.PROP_OBJECT_NAME:
                                if (tag_number != (byte)BACNET_APPLICATION_TAG.BACNET_APPLICATION_TAG_CHARACTER_STRING
                                    || tag_len == 0 || tag_len > name_text.Length || index + tag_len > BIPbuff.Length)
                                {
                                    return index;
                                }
                                fixed (char* ptext = name_text)
                                {
                                    index += Bacdcode.decode_character_string(&pbuffer[index], tag_len, ptext);
                                }
                                this.obj_data.Name = new string(name_text, 0, (int)tag_len - 1);
                                break;
                            default:
                                // Other properties are skipped byte by byte up to the closing tag
                                // 4 or the end of the buffer. The closing tag itself is not
                                // consumed.
                                while (index < BIPbuff.Length && !Bacdcode.decode_is_closing_tag_number(&pbuffer[index], 4))
                                {
                                    index++;
                                }
                                break;
                        }
                    }
                }
                return index;
            }
        }

        //encodes properties to be written
        public virtual int EncodeWriteProperty(ref byte[] BIPbuff, int index, BACNET_PROPERTY_ID prop_id, object val)
        {
            unsafe
            {
                fixed (byte* pbuffer = BIPbuff)
                {
                    // Only name, description and out-of-service are encoded here. For any other
                    // identifier nothing is written and index is returned as given.
                    switch (prop_id)
                    {
                        case BACNET_PROPERTY_ID.PROP_OBJECT_NAME:
                        case BACNET_PROPERTY_ID.PROP_DESCRIPTION:
                            index += Bacdcode.encode_application_character_string(&pbuffer[index], (string)val);
                            break;

                        case BACNET_PROPERTY_ID.PROP_OUT_OF_SERVICE:
                            index += Bacdcode.encode_application_boolean(&pbuffer[index], (bool)val);
                            break;
                    }
                }
                return index;
            }
        }

        public virtual object[] GetObjectData()
        {
            // Returns null because the base has no summary. Each subtype supplies its own
            // eight-slot array.
            return null;
        }

        //formats object value display, mostly this is overridden
        public virtual object PresentValueFormat(object val)
        {
            // Returns the value unchanged. Subtypes override this to add units or state names.
            return val;
        }
    }
}
