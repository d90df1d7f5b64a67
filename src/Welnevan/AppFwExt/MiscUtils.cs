/*
 * A set of static helpers. It copies streams into byte arrays or other streams, copies dictionary
 * entries through a DuplicationContext, makes a free numbered name, parses enum names and strips
 * assembly details from type names. ReadWriteStream reuses one 1 KB buffer per thread, kept in a
 * thread-static field and created lazily by the Buffer property.
 */
namespace Welnevan.AppFwExt
{
    using Welnevan.ContentModelingFramework;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class MiscUtils
    {
        private const int BufferSize = 0x400;
        [ThreadStatic]
        private static byte[] _buffer = null;
        /// <summary>
        /// Keeps the first two comma-separated parts inside a bracket and drops the rest up to the
        /// closing bracket, so [[System.String, mscorlib, Version=…]] becomes [[System.String,
        /// mscorlib]].
        /// </summary>
        private static readonly Regex TypeVersionRemover = new Regex("(\\[[^,]*?,\\s*[^,]*?)(,[^\\]]*?)(\\])");

        /// <summary>
        /// Reads from the current position in 16 KB chunks until Read returns 0. The input is
        /// neither rewound nor disposed.
        /// </summary>
        public static byte[] ConvertStreamToByteArray(Stream input)
        {
            byte[] buffer = new byte[0x4000];
            using (MemoryStream stream = new MemoryStream())
            {
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, count);
                }
                return stream.ToArray();
            }
        }

        public static void CopyTo<K, V>(this IDictionary<K, V> sourceDictionary, IDictionary<K, V> destDictionary)
        {
            sourceDictionary.CopyTo<K, V>(destDictionary, new DuplicationContext(null, null, null));
        }

        /// <summary>
        /// Each key and value passes through duplicationCtx.Duplicate before it is stored. The
        /// indexer overwrites keys already in destDictionary instead of throwing.
        /// </summary>
        public static void CopyTo<K, V>(this IDictionary<K, V> sourceDictionary, IDictionary<K, V> destDictionary, DuplicationContext duplicationCtx)
        {

            foreach (KeyValuePair<K, V> pair in sourceDictionary)
            {
                K key = duplicationCtx.Duplicate<K>(pair.Key);
                V value = duplicationCtx.Duplicate<V>(pair.Value);
                destDictionary[key] = value;
            }
        }

        /// <summary>
        /// Builds name plus a _NN suffix not yet used, keeping name's extension. Extensions are
        /// dropped from the existing names and from name, and a trailing _number on name is
        /// removed. Existing names containing the base take part; their text after the last
        /// underscore is parsed, and zeros and non-numbers are discarded.
        /// </summary>
        public static string GetNewName(IEnumerable<string> existingNames, string name)
        {
            int num;
            List<string> list = existingNames.ToList<string>();
            for (num = 0; num < list.Count; num++)
            {
                if (Path.HasExtension(list[num]))
                {
                    list[num] = Path.GetFileNameWithoutExtension(list[num]);
                }
            }
            string extension = null;
            if (Path.HasExtension(name))
            {
                extension = Path.GetExtension(name);
                name = Path.GetFileNameWithoutExtension(name);
            }
            if ((name.LastIndexOf('_') != -1) && int.TryParse(name.Substring(name.LastIndexOf('_') + 1), out num))
            {
                name = name.Remove(name.LastIndexOf('_'));
            }
            list = list.FindAll(delegate (string s)
            {
                return s.Contains(Path.GetFileNameWithoutExtension(name));
            });
            // No related name exists, so the bare base comes back without extension or numeric
            // suffix.
            if (list.Count == 0)
            {
                return name;
            }
            list = list.FindAll(delegate (string s)
            {
                return s.Contains("_");
            });
            // Iterates a copy so that the list can be overwritten in place with each suffix text.
            list.ToList<string>().ForEach(delegate (string s)
            {
                list[list.IndexOf(s)] = s.Substring(s.LastIndexOf('_') + 1);
            });
            List<int> suffixes = list.ConvertAll<int>(delegate (string s)
            {
                int result;
                int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
                return result;
            });
            suffixes.RemoveAll(delegate (int i)
            {
                return i == 0;
            });
            int newIndex = 0;
            // When the suffixes start at 1, Find takes the first whose successor is missing,
            // wrapping at the end. {1,2,4} gives 2 and so _03; {1,2,3} gives 3 and so _04; {2,3}
            // leaves 0 and so _01. Existing doc.txt and doc_01.txt with name doc.txt give
            // doc_02.txt.
            if (suffixes.Count > 0)
            {
                suffixes.Sort();
                int lowestSuffix = System.Math.Min(suffixes[0], suffixes[suffixes.Count - 1]);
                if (lowestSuffix == 1)
                {
                    newIndex = suffixes.Find(delegate (int i) {
                        return i + 1 != suffixes[(suffixes.IndexOf(i) + 1) % suffixes.Count];
                    });
                }
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(Path.GetFileNameWithoutExtension(name));
            // Pads to at least two digits: 2 becomes _02, and 123 stays _123.
            builder.Append(string.Format("_{0:00}", newIndex + 1));
            if (!string.IsNullOrEmpty(extension))
            {
                builder.Append(extension);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Surrounding whitespace and letter case are ignored; an unknown name makes Enum.Parse
        /// throw.
        /// </summary>
        public static T GetEnumValue<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value.Trim(), true);
        }

        public static string GetSimplyfiedTypeName(string qualifiedTypeName)
        {
            return TypeVersionRemover.Replace(qualifiedTypeName, "$1$3");
        }

        public static void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            ReadWriteStream(readStream, writeStream, true);
        }

        /// <summary>
        /// Copies in BufferSize chunks until Read returns 0. Rewinding, the default, needs a
        /// seekable read stream, and the write stream is neither flushed nor closed.
        /// </summary>
        public static void ReadWriteStream(Stream readStream, Stream writeStream, bool seekReadStreamToBegin)
        {
            if (seekReadStreamToBegin)
            {
                readStream.Seek(0L, SeekOrigin.Begin);
            }
            for (int count = readStream.Read(Buffer, 0, BufferSize); count > 0; count = readStream.Read(Buffer, 0, BufferSize))
            {
                writeStream.Write(Buffer, 0, count);
            }
            
        }

        /// <summary>
        /// A ThreadStatic field's initializer runs only for the first thread, so each thread
        /// allocates its own buffer here on first use.
        /// </summary>
        private static byte[] Buffer
        {
            get
            {
                if (_buffer == null)
                {
                    _buffer = new byte[BufferSize];
                }
                return _buffer;
            }
        }
    }
}
