using System;

namespace BACnet
{
    /// <summary>
    /// Bit String Value object. Each instance owns one row in a table shared by all Bit String Value objects.
    /// </summary>
    public class BACnetBSV : BACnetObject
    {
        static BACnetDataSet.StatusDataTable table;
        public BACnetDataSet.StatusRow data;

        static BACnetBSV()
        {
            table = new BACnetDataSet.StatusDataTable("BSV");
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetBSV(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_BITSTRING_VALUE, inst, dev)
        {
            data = table.NewStatusRow();
            data.ParentObject = obj_data.ID;
            table.AddStatusRow(data);
        }
    }
}
