using System;

namespace BACnet
{
    /// <summary>
    /// Binary Output object. Each instance owns one row in a table shared by all Binary Output objects.
    /// </summary>
    public class BACnetBO : BACnetObject
    {
        static BACnetDataSet.StatusDataTable table;
        public BACnetDataSet.StatusRow data;

        static BACnetBO()
        {
            table = new BACnetDataSet.StatusDataTable("BO");
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetBO(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_BINARY_OUTPUT, inst, dev)
        {
            data = table.NewStatusRow();
            data.ParentObject = obj_data.ID;
            table.AddStatusRow(data);
        }
    }
}
