/*
 * Exception for parse failures that prefixes every message with "Parsing Error: " and can wrap an
 * inner exception.
 */
using System;

namespace IniParser.Exceptions
{
    public class ParsingException : Exception
    {
        public ParsingException(string msg) :
        base("Parsing Error: " + msg){}

        public ParsingException(string msg, Exception innerException) :
        base("Parsing Error: " + msg, innerException){}
    }
}
