using System;

namespace BACnet
{
    /// <summary>
    /// Binary Value object. Each instance owns one row in a table shared by all Binary Value objects.
    /// </summary>
    public class BACnetBV : BACnetObject
    {
        static BACnetDataSet.StatusDataTable table;
        public BACnetDataSet.StatusRow data;

        static BACnetBV()
        {
            table = new BACnetDataSet.StatusDataTable("BV");
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetBV(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_BINARY_VALUE, inst, dev)
        {
            data = table.NewStatusRow();
            data.ParentObject = obj_data.ID;
            table.AddStatusRow(data);
        }
    }
}
