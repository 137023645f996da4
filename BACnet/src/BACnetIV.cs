using System;

namespace BACnet
{
    /// <summary>
    /// Integer Value object. Each instance owns one row in a table shared by all Integer Value objects.
    /// </summary>
    public class BACnetIV : BACnetObject
    {
        static BACnetDataSet.StatusDataTable table;
        public BACnetDataSet.StatusRow data;

        static BACnetIV()
        {
            table = new BACnetDataSet.StatusDataTable("IV");
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetIV(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_INTEGER_VALUE, inst, dev)
        {
            data = table.NewStatusRow();
            data.ParentObject = obj_data.ID;
            table.AddStatusRow(data);
        }
    }
}
