/*
 * Splits CSV text into rows of fields. Commas separate fields, a quoted field may hold commas and
 * line breaks, and blank lines are skipped. Read(string) leaves doubled quotes as they are for the
 * caller; Read(TextAsset, int) undoubles them and gives each row the number of columns asked, the
 * missing ones null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class CSVReader
{
    public static List<string[]> Read(string text)
    {
        List<string[]> rows = new List<string[]>();
        List<string> fields = new List<string>();
        StringBuilder field = new StringBuilder();
        bool isQuoted = false;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (isQuoted)
            {
                if (c != '"')
                {
                    field.Append(c);
                }
                else if (i + 1 < text.Length && text[i + 1] == '"')
                {
                    field.Append(c).Append(text[++i]);
                }
                else
                {
                    isQuoted = false;
                }
            }
            else if (c == '"')
            {
                isQuoted = true;
            }
            else if (c == ',')
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\n')
            {
                EndRow(rows, fields, field);
            }
            else if (c != '\r')
            {
                field.Append(c);
            }
        }
        EndRow(rows, fields, field);
        return rows;
    }

    public static List<string[]> Read(TextAsset file, int columns)
    {
        List<string[]> rows = Read(file.text);
        for (int i = 0; i < rows.Count; i++)
        {
            string[] row = rows[i];
            Array.Resize(ref row, columns);
            for (int j = 0; j < columns; j++)
            {
                row[j] = row[j]?.Replace("\"\"", "\"");
            }
            rows[i] = row;
        }
        return rows;
    }

    private static void EndRow(List<string[]> rows, List<string> fields, StringBuilder field)
    {
        fields.Add(field.ToString());
        field.Clear();
        if (fields.Count > 1 || fields[0].Length > 0)
        {
            rows.Add(fields.ToArray());
        }
        fields.Clear();
    }
}
