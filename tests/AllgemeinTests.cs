/*
 * Tests the helpers that need no database: the INI reader, the SQL literal extension methods, the
 * time check, the Basic-style substring helpers and the value converters of clsData_Access.
 */
using System;
using System.IO;
using Xunit;

namespace XML_Import.Tests
{
    public class AllgemeinTests
    {
        [Fact]
        public void IniFile_liest_den_Wert_der_eigenen_Section()
        {
            // IniFile.Filename is static, so setting it here changes every later IniReadValue call
            // in the test process.
            IniFile.Filename = Path.GetTempFileName();
            // ImportXML also appears in an earlier section, so the lookup must match only inside
            // [Allgemein]; the spaces around "=" must be trimmed from the value.
            File.WriteAllText(IniFile.Filename, "[Andere]\nImportXML=falsch.xml\n[Allgemein]\nDatenbankArt = SQLServer\nImportXML=daten.xml\n");

            Assert.Equal("daten.xml", IniFile.IniReadValue("Allgemein", "ImportXML"));
            Assert.Equal("SQLServer", IniFile.IniReadValue("Allgemein", "DatenbankArt"));
            Assert.Equal("", IniFile.IniReadValue("Allgemein", "DBQ"));

            File.Delete(IniFile.Filename);
            // Once the file is deleted, a key that was found before also yields an empty string.
            Assert.Equal("", IniFile.IniReadValue("Allgemein", "ImportXML"));
        }

        [Fact]
        public void ToDB_macht_SQL_Literale()
        {
            // A string of only spaces becomes SQL null, and outer spaces are trimmed before the
            // quote is doubled.
            Assert.Equal("null", "   ".ToDB());
            Assert.Equal("'O''Neil'", " O'Neil ".ToDB());
            // The length limit of 3 cuts "O'Neil" to "O'N" before quoting, so only one quote is
            // doubled.
            Assert.Equal("'O''N'", "O'Neil".ToDB(3));
            Assert.Equal("1234.50", 1234.5.ToDB());
            Assert.Equal("null", "kein Datum".ToDBDate());
        }

        [Fact]
        public void IsTime_prueft_Teile_und_Bereiche()
        {
            // Two or three parts are accepted; hours must be 0 to 23 and minutes and seconds 0 to
            // 59, and no part may be empty or non-numeric.
            Assert.True("23:59".IsTime());
            Assert.True("0:00:59".IsTime());
            Assert.False("24:00".IsTime());
            Assert.False("12:60".IsTime());
            Assert.False("12:30:60".IsTime());
            Assert.False(":30".IsTime());
            Assert.False("1:2:3:4".IsTime());
            Assert.False("ab:cd".IsTime());
        }

        [Fact]
        public void Mid_Left_Right_wie_in_Basic()
        {
            // Mid counts from 1, so start 2 with length 3 on "abcdef" gives "bcd"; Left and Right
            // return the whole string when the length is too large.
            Assert.Equal("bcd", "abcdef".Mid(2, 3));
            Assert.Equal("cdef", "abcdef".Mid(3));
            Assert.Equal("ab", "abcdef".Left(2));
            Assert.Equal("abc", "abc".Left(10));
            Assert.Equal("ef", "abcdef".Right(2));
            Assert.Equal("abc", "abc".Right(10));
        }

        [Fact]
        public void Feldleser_und_SetStringValue()
        {
            // No Init is called, so the converters are expected to work without a connection
            // string.
            clsData Data = new clsData_Access();

            Assert.Equal("'O''Neil'", Data.SetStringValue(" O'Neil "));
            Assert.Equal("null", Data.SetStringValue("  "));
            Assert.Equal("", Data.GetStringValue(DBNull.Value));
            Assert.Equal("7", Data.GetStringValue(7));
            // DBNull maps to 0, to an empty string and to a fixed early date.
            Assert.Equal(0m, Data.GetDecimalValue(DBNull.Value));
            Assert.Equal(12.5m, Data.GetDecimalValue(12.5));
            Assert.Equal(new DateTime(1800, 1, 1), Data.GetDateValue(DBNull.Value));
        }
    }
}
