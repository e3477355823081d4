// Stand-in for FlexFramework.Excel (the FlexReader asset) written for this build: reads every
// sheet of an .xlsx/.xls through the ExcelDataReader package. A row keeps its cells up to its last
// filled one (Count), and a sheet its rows up to its last non-empty one; row[i] past Count is an
// empty cell, because Utils.InitForm stops at the first row whose cell 1 is empty. A cell converts
// to string, int, float and double, from numbers and from text that holds a number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace FlexFramework.Excel
{
    public class WorkBook
    {
        readonly Dictionary<string, WorkSheet> sheets = new Dictionary<string, WorkSheet>();

        static WorkBook() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        public WorkBook(string path)
        {
            using (Stream stream = File.OpenRead(path)) Load(stream);
        }

        public WorkBook(byte[] bytes)
        {
            using (Stream stream = new MemoryStream(bytes, false)) Load(stream);
        }

        public WorkSheet this[string sheetName] => sheets[sheetName];

        void Load(Stream stream)
        {
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<Row>();
                    while (reader.Read())
                    {
                        var cells = new List<Cell>();
                        for (int i = 0; i < reader.FieldCount; i++) cells.Add(new Cell(reader.GetValue(i)));
                        while (cells.Count > 0 && cells[cells.Count - 1].IsEmpty) cells.RemoveAt(cells.Count - 1);
                        rows.Add(new Row(cells));
                    }
                    while (rows.Count > 0 && rows[rows.Count - 1].Count == 0) rows.RemoveAt(rows.Count - 1);
                    sheets[reader.Name] = new WorkSheet(rows);
                } while (reader.NextResult());
            }
        }
    }

    public class WorkSheet
    {
        public IList<Row> Rows { get; }
        public int Count => Rows.Count;
        internal WorkSheet(List<Row> rows) { Rows = rows.AsReadOnly(); }
    }

    public class Row
    {
        readonly List<Cell> cells;
        internal Row(List<Cell> cells) { this.cells = cells; }
        public int Count => cells.Count;
        public Cell this[int index] => index >= cells.Count ? Cell.Empty : cells[index];
    }

    public class Cell
    {
        internal static readonly Cell Empty = new Cell(null);
        readonly object value;
        internal Cell(object value) { this.value = value is string s && s.Length == 0 ? null : value; }
        internal bool IsEmpty => value == null;

        /// <summary>The cell as T; an empty cell gives "" for string and default(T) otherwise.</summary>
        public T Convert<T>()
        {
            if (typeof(T) == typeof(string)) return (T)(object)ToString();
            if (value == null) return default;
            if (value is T same) return same;
            object v = value is string s && typeof(T) != typeof(bool) ? double.Parse(s, CultureInfo.InvariantCulture) : value;
            return (T)System.Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        public override string ToString() => System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        public static implicit operator string(Cell cell) => cell?.ToString();
    }
}
