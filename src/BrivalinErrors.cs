/*
 * Error payload types: an outer object holding a list of entries, each with a code, a field name,
 * a message and its parameters.
 */
using System.Collections.Generic;

namespace RalvaLor
{
    public class BrivalinErrors
    {
        public List<Errors> errors { get; set; }
    }
    public class Errors
    {
        public string code { get; set; }
        public string fieldName { get; set; }
        public string message { get; set; }
        public List<string> messageParameters{ get;set; }
    }
}
