// Builds the three files MonoGame's XACT classes read, the global settings (.xgs, AudioEngine),
// each wave bank (.xwb, WaveBank) and each sound bank (.xsb, SoundBank), from an XACT project
// (.xap), because MonoGame's content builder cannot build XACT projects on Linux. Every wave
// becomes a silent placeholder of a few seconds; every cue is a simple cue that plays one wave.
//
// Usage: dotnet XactBuild.dll <project.xap> <output folder>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace XactBuild
{
    /// <summary>
    /// One block of the .xap text: its name line, its "Key = Value;" lines and its inner blocks.
    /// </summary>
    class Block
    {
        public string Name = "";
        public List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();
        public List<Block> Blocks = new List<Block>();

        public string Get(string key, string fallback = null)
        {
            foreach (var v in Values)
                if (v.Key == key)
                    return v.Value;
            return fallback;
        }

        public float GetFloat(string key, float fallback)
        {
            string s = Get(key);
            return s == null ? fallback : float.Parse(s, CultureInfo.InvariantCulture);
        }

        public IEnumerable<Block> All(string name)
        {
            return Blocks.Where(b => b.Name == name);
        }

        /// <summary>
        /// The first block of that name at any depth, or null.
        /// </summary>
        public Block Find(string name)
        {
            foreach (var b in Blocks)
            {
                if (b.Name == name)
                    return b;
                var found = b.Find(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    static class Program
    {
        const int SampleRate = 22050;
        const int WaveSeconds = 4;
        const byte ZeroDecibels = 0xb4; // MonoGame reads this volume byte as 0 dB

        // XACT's built-in variables, added when the project does not declare them: Cue.Apply3D
        // needs Distance and OrientationAngle. Name, flags (1 public, 2 read only, 4 cue
        // instance, 8 reserved), initial value, min, max.
        static readonly (string Name, byte Flags, float Initial, float Min, float Max)[] StandardVariables =
        {
            ("SpeedOfSound", 0x9, 343.5f, 0, 1000000),
            ("ReleaseTime", 0xf, 0, 0, 15000),
            ("AttackTime", 0xf, 0, 0, 15000),
            ("NumCueInstances", 0xf, 0, 0, 1024),
            ("Distance", 0xd, 0, 0, float.MaxValue),
            ("DopplerPitchScalar", 0xd, 1, 0, 4),
            ("OrientationAngle", 0xd, 0, 0, 180),
        };

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: XactBuild <project.xap> <output folder>");
                return 1;
            }
            Block project = Parse(args[0]);
            Directory.CreateDirectory(args[1]);

            Block settings = project.All("Global Settings").FirstOrDefault() ?? new Block();
            List<Block> categories = settings.All("Category").ToList();
            if (categories.Count == 0)
                foreach (string name in new[] { "Global", "Default", "Music" })
                    categories.Add(new Block { Values = { new KeyValuePair<string, string>("Name", name) } });
            List<string> categoryNames = categories.Select(c => c.Get("Name")).ToList();
            string settingsFile = FileName(settings, Path.GetFileNameWithoutExtension(args[0]), ".xgs");
            File.WriteAllBytes(Path.Combine(args[1], settingsFile), Settings(categories, settings.All("Variable").ToList()));

            List<Block> waveBanks = project.All("Wave Bank").ToList();
            foreach (Block bank in waveBanks)
                File.WriteAllBytes(Path.Combine(args[1], FileName(bank, bank.Get("Name"), ".xwb")), WaveBank(bank));

            foreach (Block bank in project.All("Sound Bank"))
            {
                byte[] data = SoundBank(bank, waveBanks, categoryNames, out string error);
                if (data == null)
                {
                    Console.Error.WriteLine(args[0] + ": " + error);
                    return 1;
                }
                File.WriteAllBytes(Path.Combine(args[1], FileName(bank, bank.Get("Name"), ".xsb")), data);
            }
            return 0;
        }

        /// <summary>
        /// Reads the .xap layout: a line alone names the block that the next "{" opens.
        /// </summary>
        static Block Parse(string path)
        {
            var stack = new Stack<Block>();
            stack.Push(new Block());
            string pending = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line == "{")
                {
                    var block = new Block { Name = pending };
                    stack.Peek().Blocks.Add(block);
                    stack.Push(block);
                }
                else if (line == "}")
                    stack.Pop();
                else if (equals > 0 && line.EndsWith(";"))
                    stack.Peek().Values.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), line.Substring(equals + 1).TrimEnd(';').Trim()));
                else if (line != "")
                    pending = line;
            }
            return stack.Last();
        }

        /// <summary>
        /// The file name part of the block's "Windows File" (written with \), else name + extension.
        /// </summary>
        static string FileName(Block block, string name, string extension)
        {
            string file = block.Get("Windows File");
            return file == null ? name + extension : file.Substring(file.Replace('\\', '/').LastIndexOf('/') + 1);
        }

        static void WriteName(BinaryWriter w, string name, int size)
        {
            var bytes = new byte[size];
            Encoding.UTF8.GetBytes(name, 0, name.Length, bytes, 0);
            w.Write(bytes);
        }

        static byte[] Settings(List<Block> categories, List<Block> variables)
        {
            var vars = new List<(string Name, byte Flags, float Initial, float Min, float Max)>();
            foreach (Block v in variables)
            {
                int flags = (v.Get("Public", "1") == "1" ? 1 : 0) | (v.Get("Read Only") == "1" ? 2 : 0)
                    | (v.Get("Global", "1") == "1" ? 0 : 4) | (v.Get("Reserved") == "1" ? 8 : 0);
                vars.Add((v.Get("Name"), (byte)flags, v.GetFloat("Initial Value", 0), v.GetFloat("Min", 0), v.GetFloat("Max", 1)));
            }
            vars.AddRange(StandardVariables.Where(s => !vars.Any(v => v.Name == s.Name)));

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            uint categoriesAt = 77, variablesAt = categoriesAt + 10 * (uint)categories.Count;
            uint categoryNamesAt = variablesAt + 13 * (uint)vars.Count;
            uint variableNamesAt = categoryNamesAt + (uint)categories.Sum(c => Encoding.UTF8.GetByteCount(c.Get("Name")) + 1);
            w.Write(0x46534758u); // "XGSF"
            w.Write((ushort)46); // tool version
            w.Write((ushort)42); // format version
            w.Write((ushort)0); // crc, not checked by MonoGame
            w.Write(0L); // last modified
            w.Write((byte)1); // platform: Windows
            w.Write((ushort)categories.Count);
            w.Write((ushort)vars.Count);
            w.Write(0); // two counts MonoGame skips
            w.Write((ushort)0); // RPC curves
            w.Write(0); // DSP presets and parameters
            // Offsets: categories, variables, four name index tables (none), names of categories
            // and of variables, RPC curves, DSP presets and DSP parameters (none).
            uint none = uint.MaxValue;
            foreach (uint offset in new[] { categoriesAt, variablesAt, none, none, none, none, categoryNamesAt, variableNamesAt, none, none, none })
                w.Write(offset);
            foreach (Block c in categories)
            {
                Block limit = c.Find("Instance Limit") ?? new Block(), crossfade = c.Find("Crossfade") ?? new Block();
                w.Write((byte)limit.GetFloat("Max Instances", 255));
                w.Write((ushort)crossfade.GetFloat("Fade In", 0));
                w.Write((ushort)crossfade.GetFloat("Fade Out", 0));
                w.Write((byte)((int)limit.GetFloat("Behavior", 0) << 3 | (int)crossfade.GetFloat("Crossfade Type", 0)));
                w.Write(ushort.MaxValue); // parent category
                w.Write(ZeroDecibels);
                w.Write((byte)((c.Get("Background Music") == "1" ? 1 : 0) | (c.Get("Public", "1") == "1" ? 2 : 0)));
            }
            foreach (var v in vars)
            {
                w.Write(v.Flags);
                w.Write(v.Initial);
                w.Write(v.Min);
                w.Write(v.Max);
            }
            foreach (string name in categories.Select(c => c.Get("Name")).Concat(vars.Select(v => v.Name)))
            {
                w.Write(Encoding.UTF8.GetBytes(name));
                w.Write((byte)0);
            }
            return stream.ToArray();
        }

        static byte[] WaveBank(Block bank)
        {
            List<Block> waves = bank.All("Wave").ToList();
            int waveBytes = SampleRate * WaveSeconds * 2;
            int metadataAt = 148, dataAt = metadataAt + 24 * waves.Count;

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46); // content version
            w.Write(44); // header version
            // Segments, offset and length: bank data, entry metadata, seek tables, entry names, wave data.
            foreach (int value in new[] { 52, 96, metadataAt, 24 * waves.Count, dataAt, 0, 0, 0, dataAt, waveBytes * waves.Count })
                w.Write(value);
            w.Write(0); // flags: in-memory bank, no entry names
            w.Write(waves.Count);
            WriteName(w, bank.Get("Name"), 64);
            w.Write(24); // entry metadata size
            w.Write(64); // entry name size
            w.Write(4); // alignment
            w.Write(0); // compact format
            w.Write(0L); // build time
            // 16-bit mono PCM: codec 0, 1 channel, the rate, block align 2, 16-bit flag.
            int format = (1 << 2) | (SampleRate << 5) | (2 << 23) | (1 << 31);
            for (int i = 0; i < waves.Count; i++)
            {
                w.Write((SampleRate * WaveSeconds) << 4); // duration in samples, above 4 flag bits
                w.Write(format);
                w.Write(i * waveBytes);
                w.Write(waveBytes);
                w.Write(0L); // no loop region
            }
            w.Write(new byte[waveBytes * waves.Count]);
            return stream.ToArray();
        }

        /// <summary>
        /// Each cue plays the wave its sound names (a Wave Entry's Bank Name and Entry Name), or
        /// else the wave of the cue's own name, in the category its sound names (else Default).
        /// </summary>
        static byte[] SoundBank(Block bank, List<Block> waveBanks, List<string> categoryNames, out string error)
        {
            error = null;
            var bankNames = new List<string>();
            var entries = new List<(string Name, int Category, int Bank, int Track)>();
            foreach (Block cue in bank.All("Cue"))
            {
                string name = cue.Get("Name");
                string soundName = cue.Find("Sound Entry")?.Get("Name") ?? name;
                Block sound = bank.All("Sound").FirstOrDefault(s => s.Get("Name") == soundName) ?? new Block();
                Block waveEntry = sound.Find("Wave Entry") ?? new Block();
                string waveName = waveEntry.Get("Entry Name", name), bankName = waveEntry.Get("Bank Name");
                string category = sound.Find("Category Entry")?.Get("Name") ?? "Default";
                Block waveBank = waveBanks.FirstOrDefault(b => (bankName == null || b.Get("Name") == bankName)
                    && b.All("Wave").Any(v => v.Get("Name") == waveName));
                if (waveBank == null || !categoryNames.Contains(category))
                {
                    error = "cue " + name + ": no wave " + waveName + " or no category " + category;
                    return null;
                }
                if (!bankNames.Contains(waveBank.Get("Name")))
                    bankNames.Add(waveBank.Get("Name"));
                int track = waveBank.All("Wave").ToList().FindIndex(v => v.Get("Name") == waveName);
                entries.Add((name, categoryNames.IndexOf(category), bankNames.IndexOf(waveBank.Get("Name")), track));
            }

            byte[] cueNames = Encoding.UTF8.GetBytes(string.Concat(entries.Select(e => e.Name + "\0")));
            uint bankNamesAt = 138, cueNamesAt = bankNamesAt + 64 * (uint)bankNames.Count;
            uint cuesAt = cueNamesAt + (uint)cueNames.Length, soundsAt = cuesAt + 5 * (uint)entries.Count;

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(0x4B424453u); // "SDBK"
            w.Write((ushort)46); // tool version
            w.Write((ushort)43); // format version
            w.Write((ushort)0); // crc, not checked by MonoGame
            w.Write(0L); // last modified
            w.Write((byte)1); // platform: Windows
            w.Write((ushort)entries.Count); // simple cues
            w.Write((ushort)0); // complex cues
            w.Write((ushort)0);
            w.Write((ushort)entries.Count); // all cues
            w.Write((byte)bankNames.Count);
            w.Write((ushort)entries.Count); // sounds
            w.Write((ushort)cueNames.Length);
            w.Write((ushort)0);
            // Offsets: simple cues, complex cues (none), cue names, variation tables and two more
            // (none), wave bank names, cue name hash tables (none), sounds.
            uint none = uint.MaxValue;
            foreach (uint offset in new[] { cuesAt, none, cueNamesAt, none, none, none, bankNamesAt, none, none, soundsAt })
                w.Write(offset);
            WriteName(w, bank.Get("Name"), 64);
            foreach (string name in bankNames)
                WriteName(w, name, 64);
            w.Write(cueNames);
            for (int i = 0; i < entries.Count; i++)
            {
                w.Write((byte)0); // flags
                w.Write(soundsAt + 12 * (uint)i);
            }
            foreach (var e in entries)
            {
                w.Write((byte)0); // flags: simple sound, no RPC or DSP
                w.Write((ushort)e.Category);
                w.Write(ZeroDecibels);
                w.Write((short)0); // pitch
                w.Write((byte)0); // priority
                w.Write((ushort)12); // entry length
                w.Write((ushort)e.Track);
                w.Write((byte)e.Bank);
            }
            return stream.ToArray();
        }
    }
}
