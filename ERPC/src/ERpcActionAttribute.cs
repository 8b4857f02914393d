/*
 * Marks a method with a per-call timeout in milliseconds.
 */
using System;

namespace ERPC
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ERpcActionAttribute : Attribute
    {
        /// <summary>
        /// 超时（毫秒）
        /// </summary>
        public int Timeout { get; set; }
    }
}
