using System;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Stores time/filepath combinations for storage in the load UI menu.
    /// </summary>
    public class ASaveFileTimeEntry
    {
        /// <summary>
        /// Paired with Filepath so the load menu can order saves by time.
        /// </summary>
        public DateTime Timestamp;

        public string Filepath;
    }
}
