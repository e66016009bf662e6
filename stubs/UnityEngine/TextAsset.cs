// Stand-in for Unity's TextAsset: a text or binary file asset, made by the host from a string or from bytes.
using System;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            _bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(byte[] bytes)
        {
            _bytes = (byte[])bytes.Clone();
        }

        public string text => Encoding.UTF8.GetString(_bytes);

        public byte[] bytes => (byte[])_bytes.Clone();

        public override string ToString()
        {
            return text;
        }
    }
}
