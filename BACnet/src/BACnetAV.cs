using System;

namespace BACnet
{
    /// <summary>
    /// Analog Value object. Each instance owns one row in a table shared by all Analog Value objects.
    /// </summary>
    public class BACnetAV : BACnetObject
    {
        static BACnetDataSet.StatusDataTable table;
        public BACnetDataSet.StatusRow data;

        static BACnetAV()
        {
            table = new BACnetDataSet.StatusDataTable("AV");
        }

        public static void Clear()
        {
            table.Clear();
        }

        public BACnetAV(uint inst, BACnetDevice dev)
            : base(BACNET_OBJECT_TYPE.OBJECT_ANALOG_VALUE, inst, dev)
        {
            data = table.NewStatusRow();
            data.ParentObject = obj_data.ID;
            table.AddStatusRow(data);
        }
    }
}
