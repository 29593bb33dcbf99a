/*
 * Exception carrying the name of the ACM function that failed and its numeric result code, both
 * also folded into the message text.
 */
using System;
using System.Linq;

namespace Valvidor.Audio.Acm
    {
    class AcmConversionException : Exception
        {
        public uint MMResult;
        public string Function;

        public AcmConversionException(string function, uint result) : 
            base("error returned from ACM function '" + function + "' - code " + result.ToString())
            {
            this.Function = function;
            this.MMResult = result;
            }
        }
    }
