/*
 * Keeps a stack of short identifiers and exposes them joined as a bracketed string, e.g.
 * [1A2B][00F3]. Each constructor starts a fresh list, copied from a parent when one is given, and
 * pushes one more id, either supplied or random. PushId and PopId change the stack and rebuild the
 * cached Id each time.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PRILALIO.SDK.Contracts.Internal
{
    public class FlowData
    {
        private string _idCache;

        private List<string> _identifiers;
        /// <summary>
        /// Shared by every instance and used for all random ids.
        /// </summary>
        static Random random = new Random();

        public string Id
        {
            get
            {
                return _idCache;
            }
        }

        public string ChildId
        {
            get
            {
                // Computed on each read: Id plus a new random suffix that is not pushed, so two
                // reads differ, e.g. [1A2B][C3D4].
                return String.Format(StandardConstantValues.Defaults.Culture, "{0}[{1}]", Id, GenerateLogId(4));
            }
        }

        public FlowData()
        {
            _identifiers = new List<String>();
            PushId();
        }

        public FlowData(string id)
        {
            _identifiers = new List<String>();
            PushId(id);
        }

        public FlowData(FlowData data)
        {
            if (data == null)
            {
                _identifiers = new List<string>();
            }
            else
            {
                // Copies the parent's list, so pushes and pops here never change the parent's Id.
                _identifiers = new List<string>(data._identifiers);
            }
            PushId();
        }

        public FlowData(FlowData data, string id)
        {
            if (data == null)
            {
                _identifiers = new List<string>();
            }
            else
            {
                _identifiers = new List<string>(data._identifiers);
            }
            PushId(id);
        }

        public void PushId()
        {
            PushId(GenerateLogId(4));
        }

        public void PushId(string id)
        {
            _identifiers.Add(id);
            Rebuild();
        }

        public void PopId()
        {
            // Popping an empty stack does nothing, and Id becomes the empty string.
            if (_identifiers.Count > 0)
                _identifiers.RemoveAt(_identifiers.Count - 1);
            Rebuild();
        }

        private void Rebuild()
        {
            StringBuilder builder = new StringBuilder("");
            foreach (var id in _identifiers)
                builder.AppendFormat("[{0}]", id);
            _idCache = builder.ToString();
        }

        /// <summary>
        /// Formats a non-negative random int as uppercase hex and keeps the last size digits,
        /// padding shorter strings with leading zeros: 0x7A3F12 gives 3F12, and 0xAB gives 00AB.
        /// </summary>
        private string GenerateLogId(int size = 4)
        {
            string id = random.Next().ToString("X", StandardConstantValues.Defaults.Culture);
            if (id.Length >= size) {
                return id.Substring(id.Length - size);
            }
            else
            {
                return id.PadLeft(size, '0');
            }
        }
    }
}
