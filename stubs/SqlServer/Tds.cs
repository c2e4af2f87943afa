// Stand-in for SQL Server: the TDS packets, tokens and data types that it reads and writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>The column types that the stand-in sends: each a TDS nullable type.</summary>
    enum ColumnType { Int, BigInt, Float, NVarChar, VarBinary }

    /// <summary>A result set: names, types and rows.</summary>
    class Table
    {
        public string[] Names;
        public ColumnType[] Types;
        public List<object[]> Rows = new List<object[]>();

        /// <summary>Reads the current result of a SQLite reader; the types follow the declared ones, else the values.</summary>
        public static Table Read(Microsoft.Data.Sqlite.SqliteDataReader reader)
        {
            var table = new Table { Names = new string[reader.FieldCount], Types = new ColumnType[reader.FieldCount] };
            var declared = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                table.Names[i] = reader.GetName(i);
                declared[i] = reader.GetDataTypeName(i).ToLowerInvariant();
            }
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                table.Rows.Add(row);
            }
            for (int i = 0; i < declared.Length; i++) table.Types[i] = TypeOf(declared[i], table.Rows, i);
            return table;
        }

        static ColumnType TypeOf(string declared, List<object[]> rows, int column)
        {
            if (declared == "blob")
            {
                // No declared type and a null first value: the first value that is there decides.
                foreach (var row in rows)
                {
                    if (row[column] is long) return ColumnType.BigInt;
                    if (row[column] is double) return ColumnType.Float;
                    if (row[column] is byte[]) return ColumnType.VarBinary;
                    if (row[column] != null) break;
                }
                return ColumnType.NVarChar;
            }
            if (declared.Contains("bigint") || declared == "integer") return ColumnType.BigInt;
            // Any other declared type containing int, tinyint and smallint among them, goes out as
            // a 4-byte INTN, so the client reads an int where SQL Server would send a byte or a
            // short.
            if (declared.Contains("int")) return ColumnType.Int;
            // Decimal, numeric and money columns are sent as 8-byte floats (FLTN), so the client
            // reads them as doubles, whereas SQL Server sends them as DECIMALN or MONEYN values.
            foreach (var name in new[] { "real", "floa", "doub", "dec", "num", "money" })
            {
                if (declared.Contains(name)) return ColumnType.Float;
            }
            return declared.Contains("binary") ? ColumnType.VarBinary : ColumnType.NVarChar;
        }
    }

    /// <summary>Reads the body of a client message.</summary>
    class TdsReader : BinaryReader
    {
        public TdsReader(byte[] data) : base(new MemoryStream(data), Encoding.Unicode) { }

        public bool AtEnd { get { return BaseStream.Position >= BaseStream.Length; } }

        public string Chars(int count) { return Encoding.Unicode.GetString(ReadBytes(count * 2)); }

        public string BVarChar() { return Chars(ReadByte()); }

        /// <summary>Skips ALL_HEADERS (transaction descriptor and the like) before a request.</summary>
        public void SkipAllHeaders()
        {
            long start = BaseStream.Position;
            BaseStream.Position = start + ReadUInt32();
        }

        /// <summary>TYPE_INFO of the types that the stand-in sends, as the client sends them back: the type, its size skipped.</summary>
        public byte ReadTypeInfo()
        {
            byte type = ReadByte();
            switch (type)
            {
                case 0x26: case 0x6D: ReadByte(); break; // INTN, FLTN
                case 0xE7: ReadBytes(2 + 5); break; // NVARCHAR: size, collation
                case 0xA5: ReadUInt16(); break; // BIGVARBINARY
                default: throw new NotSupportedException("The SQL Server stand-in does not take TDS type 0x" + type.ToString("X2") + ".");
            }
            return type;
        }

        /// <summary>Reads a value of the type given, as SQLite stores it.</summary>
        public object ReadValue(byte type)
        {
            switch (type)
            {
                case 0x26:
                    switch (ReadByte())
                    {
                        case 0: return null;
                        case 1: return (long)ReadByte();
                        case 2: return (long)ReadInt16();
                        case 4: return (long)ReadInt32();
                        default: return ReadInt64();
                    }
                case 0x6D:
                    switch (ReadByte())
                    {
                        case 0: return null;
                        case 4: return (double)ReadSingle();
                        default: return ReadDouble();
                    }
                default:
                    int length = ReadUInt16();
                    if (length == 0xFFFF) return null;
                    byte[] bytes = ReadBytes(length);
                    return type == 0xE7 ? Encoding.Unicode.GetString(bytes) : (object)bytes;
            }
        }
    }

    /// <summary>Writes the tokens of a server reply.</summary>
    class TdsWriter : BinaryWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        /// <summary>The collation the stand-in gives its character data: Latin1_General, case-insensitive.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public TdsWriter() : base(new MemoryStream(), Encoding.Unicode) { }

        public byte[] ToArray() { return ((MemoryStream)BaseStream).ToArray(); }

        public void BVarChar(string text)
        {
            Write((byte)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        public void UsVarChar(string text)
        {
            Write((ushort)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>ENVCHANGE with text values (database, packet size).</summary>
        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Write((byte)0xE3);
            Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        /// <summary>ENVCHANGE with binary values (collation, transactions).</summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Write((byte)0xE3);
            Write((ushort)(3 + newValue.Length + oldValue.Length));
            Write(type);
            Write((byte)newValue.Length);
            Write(newValue);
            Write((byte)oldValue.Length);
            Write(oldValue);
        }

        /// <summary>DONE (or DONEPROC, DONEINPROC); SqlClient counts the rows of a command other than select (0xC1).</summary>
        public void Done(ushort status, long rowCount, byte token = 0xFD, ushort command = 0xC3)
        {
            Write(token);
            Write((ushort)(status | (rowCount >= 0 ? DoneCount : 0)));
            Write(command);
            Write(rowCount >= 0 ? rowCount : 0);
        }

        public void Error(int number, string message)
        {
            string server = "SqlServerStandIn";
            Write((byte)0xAA);
            Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
            Write(number);
            Write((byte)1);
            Write((byte)16);
            UsVarChar(message);
            BVarChar(server);
            BVarChar("");
            Write(1);
        }

        /// <summary>COLMETADATA, a ROW a row, and the DONE (DONEINPROC inside a procedure) that counts them.</summary>
        public void Result(Table table, bool inProcedure)
        {
            Write((byte)0x81);
            Write((ushort)table.Names.Length);
            for (int i = 0; i < table.Names.Length; i++)
            {
                // Every column goes out nullable with user type 0, and every character or binary
                // column with a maximum size of 8000, whatever the table declares; SQL Server
                // reports each column's own nullability and size.
                Write(0);
                Write((ushort)0x0001); // nullable
                switch (table.Types[i])
                {
                    case ColumnType.Int: Write((byte)0x26); Write((byte)4); break;
                    case ColumnType.BigInt: Write((byte)0x26); Write((byte)8); break;
                    case ColumnType.Float: Write((byte)0x6D); Write((byte)8); break;
                    case ColumnType.VarBinary: Write((byte)0xA5); Write((ushort)8000); break;
                    default: Write((byte)0xE7); Write((ushort)8000); Write(Collation); break;
                }
                BVarChar(table.Names[i]);
            }
            foreach (var row in table.Rows)
            {
                Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++) Value(table.Types[i], row[i]);
            }
            Done(DoneMore, table.Rows.Count, inProcedure ? (byte)0xFF : (byte)0xFD, 0xC1);
        }

        void Value(ColumnType type, object value)
        {
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            if (value == null)
            {
                if (type == ColumnType.NVarChar || type == ColumnType.VarBinary) Write(ushort.MaxValue);
                else Write((byte)0);
                return;
            }
            switch (type)
            {
                case ColumnType.Int: Write((byte)4); Write(Convert.ToInt32(value, invariant)); break;
                case ColumnType.BigInt: Write((byte)8); Write(Convert.ToInt64(value, invariant)); break;
                case ColumnType.Float: Write((byte)8); Write(Convert.ToDouble(value, invariant)); break;
                case ColumnType.VarBinary:
                    var bytes = value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, invariant));
                    Write((ushort)bytes.Length);
                    Write(bytes);
                    break;
                default:
                    var text = value is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(value, invariant);
                    Write((ushort)(2 * text.Length));
                    Write(Encoding.Unicode.GetBytes(text));
                    break;
            }
        }
    }
}
