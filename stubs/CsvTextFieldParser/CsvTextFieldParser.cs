// Stand-in for the CsvTextFieldParser package, which no registry here serves. It holds only what
// CsvHandler calls and hands the parsing to .NET's own Microsoft.VisualBasic.FileIO.TextFieldParser.
using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace NotVisualBasic.FileIO
{
    /// <summary>
    /// Reads comma-delimited records; fields may be quoted, a doubled quote inside a quoted field
    /// stands for one quote, and every field is kept exactly as written.
    /// </summary>
    public class CsvTextFieldParser : IDisposable
    {
        private readonly TextFieldParser _parser;

        public CsvTextFieldParser(string path) : this(new TextFieldParser(path))
        {
        }

        public CsvTextFieldParser(Stream stream) : this(new TextFieldParser(stream))
        {
        }

        private CsvTextFieldParser(TextFieldParser parser)
        {
            _parser = parser;
            _parser.TextFieldType = FieldType.Delimited;
            _parser.SetDelimiters(",");
            _parser.HasFieldsEnclosedInQuotes = true;
            _parser.TrimWhiteSpace = false;
        }

        public bool EndOfData => _parser.EndOfData;

        public string[] ReadFields()
        {
            return _parser.ReadFields();
        }

        public void Dispose()
        {
            _parser.Dispose();
        }
    }
}
