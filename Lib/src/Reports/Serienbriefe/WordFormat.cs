/*
 * Attribute carrying a format string, read back through Format.
 */
using System;

namespace Lib.Reports.Serienbriefe;

public class WordFormat(string format) : Attribute
{
    public string Format { get; } = format;
}
