/*
 * Serializable shape of an error reply: a numeric status code, an error code string and a trace
 * id.
 */
using System;

namespace Assets.Scripts.Models
{
    [Serializable]
    public class ErrorResponse
    {
        public int statusCode;
        public string errorCode;
        public string traceId;
    }
}
