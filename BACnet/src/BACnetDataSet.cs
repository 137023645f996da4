/*
 * Typed DataTable and DataRow pairs for the object model: one Object table with a row per object,
 * and per-type tables whose rows point back to an object through ParentObject. Each table class
 * overrides GetRowType and NewRowFromBuilder so that NewRow builds its own row class; the casts in
 * the NewXRow methods rely on this, and AddXRow then stores the detached row in the table. Columns
 * are created in the constructors through BaseDataTable.AddColumn, and AddStatusColumns adds the
 * set shared by all object tables. AODataTable and TVDataTable reuse the AI and DV columns through
 * protected constructors that take a table name. Row properties read columns by name and unbox
 * straight to the column type.
 */
using System;
using System.Data;

namespace BACnet
{
    /// <summary>
    /// Typed tables of the object model. Every column has a default, so a fresh row can be read.
    /// </summary>
    public class BACnetDataSet : DataSet
    {
        public class BaseDataTable : DataTable
        {
            public BaseDataTable(string name)
                : base(name)
            {
            }

            /// <summary>
            /// Give each default in the column's own type, such as (byte)0 or 0u, which is the type
            /// the row getters unbox to.
            /// </summary>
            protected void AddColumn(string name, Type type, object defaultValue)
            {
                DataColumn column = Columns.Add(name, type);
                column.DefaultValue = defaultValue;
            }

            // ParentObject and the status columns that every object table holds
            protected void AddStatusColumns()
            {
                // Holds the ID of the object's Object-table row, since the object classes copy
                // obj_data.ID into it; the default 0 matches no object row because IDs start at 1.
                AddColumn("ParentObject", typeof(int), 0);
                AddColumn("Status_Flags", typeof(byte), (byte)0);
                AddColumn("Reliability", typeof(byte), (byte)0);
                AddColumn("Out_Of_Service", typeof(bool), false);
            }
        }

        /// <summary>
        /// The getters cast directly, so a column holding DBNull would throw InvalidCastException;
        /// every status column therefore starts from a typed default.
        /// </summary>
        public class StatusRow : DataRow
        {
            public StatusRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int ParentObject
            {
                get { return (int)this["ParentObject"]; }
                set { this["ParentObject"] = value; }
            }

            public byte Status_Flags
            {
                get { return (byte)this["Status_Flags"]; }
                set { this["Status_Flags"] = value; }
            }

            public byte Reliability
            {
                get { return (byte)this["Reliability"]; }
                set { this["Reliability"] = value; }
            }

            public bool Out_Of_Service
            {
                get { return (bool)this["Out_Of_Service"]; }
                set { this["Out_Of_Service"] = value; }
            }
        }

        //===== Object: one row for every object of every device =====
        public class ObjectDataTable : BaseDataTable
        {
            public ObjectDataTable()
                : base("Object")
            {
                // ID has no default value: AutoIncrement numbers the rows 1, 2, 3 and so on (seed
                // 1, default step 1).
                DataColumn id = Columns.Add("ID", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
                AddColumn("ParentDevice", typeof(int), 0);
                AddColumn("Instance", typeof(uint), 0u);
                AddColumn("Type", typeof(ushort), (ushort)0);
                AddColumn("Name", typeof(string), "");
                AddColumn("Description", typeof(string), "");
            }

            /// <summary>
            /// The cast holds only because NewRowFromBuilder below makes NewRow build an ObjectRow.
            /// The row stays detached until AddObjectRow stores it.
            /// </summary>
            public ObjectRow NewObjectRow() { return (ObjectRow)NewRow(); }
            public void AddObjectRow(ObjectRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(ObjectRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ObjectRow(builder); }
        }

        public class ObjectRow : DataRow
        {
            public ObjectRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            /// <summary>
            /// Read-only, because the AutoIncrement column supplies the value.
            /// </summary>
            public int ID
            {
                get { return (int)this["ID"]; }
            }

            public int ParentDevice
            {
                get { return (int)this["ParentDevice"]; }
                set { this["ParentDevice"] = value; }
            }

            public uint Instance
            {
                get { return (uint)this["Instance"]; }
                set { this["Instance"] = value; }
            }

            public ushort Type
            {
                get { return (ushort)this["Type"]; }
                set { this["Type"] = value; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public string Description
            {
                get { return (string)this["Description"]; }
                set { this["Description"] = value; }
            }
        }

        //===== AI and AO: analog value with units =====
        public class AIDataTable : BaseDataTable
        {
            public AIDataTable()
                : this("AI")
            {
            }

            /// <summary>
            /// Protected so that AODataTable can build the same status, Present_Value and Units
            /// columns under the name "AO".
            /// </summary>
            protected AIDataTable(string name)
                : base(name)
            {
                AddStatusColumns();
                AddColumn("Present_Value", typeof(float), 0f);
                AddColumn("Units", typeof(ushort), (ushort)0);
            }

            public AIRow NewAIRow() { return (AIRow)NewRow(); }
            public void AddAIRow(AIRow row) { Rows.Add(row); }
            /// <summary>
            /// The two overrides go together: GetRowType gives DataTable the row class, and
            /// NewRowFromBuilder creates it. AODataTable overrides both again so that its rows are
            /// AORow.
            /// </summary>
            protected override Type GetRowType() { return typeof(AIRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new AIRow(builder); }
        }

        public class AIRow : StatusRow
        {
            public AIRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public float Present_Value
            {
                get { return (float)this["Present_Value"]; }
                set { this["Present_Value"] = value; }
            }

            public ushort Units
            {
                get { return (ushort)this["Units"]; }
                set { this["Units"] = value; }
            }
        }

        /// <summary>
        /// An AO table has exactly the AI columns, and only its name and row class differ. NewAIRow
        /// would still work on it because AORow derives from AIRow.
        /// </summary>
        public class AODataTable : AIDataTable
        {
            public AODataTable()
                : base("AO")
            {
            }

            public AORow NewAORow() { return (AORow)NewRow(); }
            public void AddAORow(AORow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(AORow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new AORow(builder); }
        }

        /// <summary>
        /// Adds no members; its only purpose is to give AO rows their own type.
        /// </summary>
        public class AORow : AIRow
        {
            public AORow(DataRowBuilder builder)
                : base(builder)
            {
            }
        }

        //===== BI: binary value with its texts =====
        public class BIDataTable : BaseDataTable
        {
            public BIDataTable()
                : base("BI")
            {
                AddStatusColumns();
                // Present_Value is a bool here, unlike the float in AI, and both texts default to
                // empty strings.
                AddColumn("Present_Value", typeof(bool), false);
                AddColumn("Active_Text", typeof(string), "");
                AddColumn("Inactive_Text", typeof(string), "");
            }

            public BIRow NewBIRow() { return (BIRow)NewRow(); }
            public void AddBIRow(BIRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(BIRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new BIRow(builder); }
        }

        public class BIRow : StatusRow
        {
            public BIRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public bool Present_Value
            {
                get { return (bool)this["Present_Value"]; }
                set { this["Present_Value"] = value; }
            }

            public string Active_Text
            {
                get { return (string)this["Active_Text"]; }
                set { this["Active_Text"] = value; }
            }

            public string Inactive_Text
            {
                get { return (string)this["Inactive_Text"]; }
                set { this["Inactive_Text"] = value; }
            }
        }

        //===== DV and TV: date and time values =====
        public class DVDataTable : BaseDataTable
        {
            public DVDataTable()
                : this("DV")
            {
            }

            /// <summary>
            /// Protected so that TVDataTable gets the same columns under the name "TV".
            /// </summary>
            protected DVDataTable(string name)
                : base(name)
            {
                AddStatusColumns();
                // A fresh row reads as DateTime.MinValue instead of failing on DBNull.
                AddColumn("Present_Value", typeof(DateTime), DateTime.MinValue);
            }

            public DVRow NewDVRow() { return (DVRow)NewRow(); }
            public void AddDVRow(DVRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(DVRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DVRow(builder); }
        }

        public class DVRow : StatusRow
        {
            public DVRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            /// <summary>
            /// TV rows also hold their time value in this full DateTime property.
            /// </summary>
            public DateTime Present_Value
            {
                get { return (DateTime)this["Present_Value"]; }
                set { this["Present_Value"] = value; }
            }
        }

        public class TVDataTable : DVDataTable
        {
            public TVDataTable()
                : base("TV")
            {
            }

            public TVRow NewTVRow() { return (TVRow)NewRow(); }
            public void AddTVRow(TVRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(TVRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TVRow(builder); }
        }

        public class TVRow : DVRow
        {
            public TVRow(DataRowBuilder builder)
                : base(builder)
            {
            }
        }

        //===== MSV: state number (from 1) into State_Text =====
        public class MSVDataTable : BaseDataTable
        {
            public MSVDataTable()
                : base("MSV")
            {
                AddStatusColumns();
                // The default 0 lies below the first state number, 1. Under the from-1 numbering,
                // a Present_Value of 2 names State_Text[1].
                AddColumn("Present_Value", typeof(uint), 0u);
                // The column is typed object so that it can hold a string array; its default is an
                // empty array, not DBNull.
                AddColumn("State_Text", typeof(object), new string[0]);
            }

            public MSVRow NewMSVRow() { return (MSVRow)NewRow(); }
            public void AddMSVRow(MSVRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(MSVRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new MSVRow(builder); }
        }

        public class MSVRow : StatusRow
        {
            public MSVRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public uint Present_Value
            {
                get { return (uint)this["Present_Value"]; }
                set { this["Present_Value"] = value; }
            }

            /// <summary>
            /// Returns object, so callers cast it to the type they stored, such as string[] for the
            /// default.
            /// </summary>
            public object State_Text
            {
                get { return this["State_Text"]; }
                set { this["State_Text"] = value; }
            }
        }

        //===== Program: state and source =====
        public class ProgramDataTable : BaseDataTable
        {
            public ProgramDataTable()
                : base("Program")
            {
                AddStatusColumns();
                // Program_State defaults to 0 and Source to an empty string.
                AddColumn("Program_State", typeof(byte), (byte)0);
                AddColumn("Source", typeof(string), "");
            }

            public ProgramRow NewProgramRow() { return (ProgramRow)NewRow(); }
            public void AddProgramRow(ProgramRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(ProgramRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ProgramRow(builder); }
        }

        public class ProgramRow : StatusRow
        {
            public ProgramRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public byte Program_State
            {
                get { return (byte)this["Program_State"]; }
                set { this["Program_State"] = value; }
            }

            public string Source
            {
                get { return (string)this["Source"]; }
                set { this["Source"] = value; }
            }
        }

        //===== AV, BO, BSV, BV, IV: the status columns only =====
        public class StatusDataTable : BaseDataTable
        {
            /// <summary>
            /// Takes the table name so that one class can serve several object types; BACnetAV
            /// passes "AV" and BACnetBO passes "BO".
            /// </summary>
            public StatusDataTable(string name)
                : base(name)
            {
                AddStatusColumns();
            }

            /// <summary>
            /// Uses the same NewRow cast pattern as the other tables, and every row here is a plain
            /// StatusRow.
            /// </summary>
            public StatusRow NewStatusRow() { return (StatusRow)NewRow(); }
            public void AddStatusRow(StatusRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(StatusRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new StatusRow(builder); }
        }
    }
}
