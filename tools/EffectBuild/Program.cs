// Builds a placeholder MonoGame effect for OpenGL (DesktopGL), because MonoGame's effect
// compiler needs Windows' shader compiler and cannot build .fx files on Linux. The effect draws
// the texture in sampler slot 0 unchanged, times the vertex colour (as SpriteBatch's own effect
// does), and holds the techniques and parameters that a short description file names:
//
//   # a comment
//   technique Technique1
//   param float screenWidth
//   param float3 lightPosition
//   param float4 CharacterColor
//   param texture Texture0
//
// Parameter types are float, float2, float3, float4 and texture. With no technique line the
// effect gets one technique, "Technique1". Each technique has one pass with only a pixel
// shader, so the vertex shader bound before (SpriteBatch's) stays in use. The shader's sampler
// takes its texture from the first texture parameter, or from an added parameter "Texture" when
// none is named; SpriteBatch puts its own texture in slot 0 after applying the pass anyway.
//
// Usage: dotnet EffectBuild.dll <description.effect> <output.xnb>
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EffectBuild
{
    class Parameter
    {
        public string Name;
        public string Type;
    }

    static class Program
    {
        const string PixelShader =
            "#ifdef GL_ES\n" +
            "precision mediump float;\n" +
            "precision mediump int;\n" +
            "#endif\n" +
            "\n" +
            "uniform sampler2D ps_s0;\n" +
            "varying vec4 vFrontColor;\n" +
            "varying vec4 vTexCoord0;\n" +
            "\n" +
            "void main()\n" +
            "{\n" +
            "\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n" +
            "}\n";

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: EffectBuild <description.effect> <output.xnb>");
                return 1;
            }

            var techniques = new List<string>();
            var parameters = new List<Parameter>();
            int lineNumber = 0;
            foreach (string raw in File.ReadAllLines(args[0]))
            {
                lineNumber++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "technique" && words.Length == 2)
                    techniques.Add(words[1]);
                else if (words[0] == "param" && words.Length == 3 && SizeOf(words[1]) >= 0)
                    parameters.Add(new Parameter { Type = words[1], Name = words[2] });
                else
                {
                    Console.Error.WriteLine(args[0] + "(" + lineNumber + "): expected 'technique <name>' or 'param <float|float2|float3|float4|texture> <name>'");
                    return 1;
                }
            }
            if (techniques.Count == 0)
                techniques.Add("Technique1");

            int textureParameter = parameters.FindIndex(p => p.Type == "texture");
            if (textureParameter < 0)
            {
                parameters.Add(new Parameter { Type = "texture", Name = "Texture" });
                textureParameter = parameters.Count - 1;
            }

            byte[] effect = WriteEffect(techniques, parameters, textureParameter);
            string folder = Path.GetDirectoryName(Path.GetFullPath(args[1]));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(args[1], WriteXnb(effect));
            return 0;
        }

        /// <summary>
        /// Number of floats a parameter type holds, 0 for a texture, -1 for an unknown type.
        /// </summary>
        static int SizeOf(string type)
        {
            switch (type)
            {
                case "float": return 1;
                case "float2": return 2;
                case "float3": return 3;
                case "float4": return 4;
                case "texture": return 0;
                default: return -1;
            }
        }

        /// <summary>
        /// The MGFX effect (version 10, OpenGL profile) as MonoGame's Effect reads it.
        /// </summary>
        static byte[] WriteEffect(List<string> techniques, List<Parameter> parameters, int textureParameter)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);

            // No constant buffers: the shader reads no parameter, so none has to reach the GPU.
            w.Write(0);

            // One shader, the pixel shader.
            w.Write(1);
            w.Write(false);
            byte[] code = Encoding.ASCII.GetBytes(PixelShader);
            w.Write(code.Length);
            w.Write(code);
            w.Write((byte)1);                   // samplers
            w.Write((byte)0);                   // 2D
            w.Write((byte)0);                   // texture slot
            w.Write((byte)0);                   // sampler slot
            w.Write(false);                     // no sampler state of its own
            w.Write("ps_s0");
            w.Write((byte)textureParameter);
            w.Write((byte)0);                   // constant buffers
            w.Write((byte)0);                   // vertex attributes

            w.Write(parameters.Count);
            foreach (var p in parameters)
            {
                int size = SizeOf(p.Type);
                // Class Scalar, Vector or Object; type Single or Texture2D.
                w.Write((byte)(size == 0 ? 3 : size == 1 ? 0 : 1));
                w.Write((byte)(size == 0 ? 7 : 3));
                w.Write(p.Name);
                w.Write("");                    // semantic
                w.Write(0);                     // annotations
                w.Write((byte)(size == 0 ? 0 : 1));
                w.Write((byte)size);
                w.Write(0);                     // array elements
                w.Write(0);                     // struct members
                for (int i = 0; i < size; i++)
                    w.Write(0f);
            }

            w.Write(techniques.Count);
            foreach (string t in techniques)
            {
                w.Write(t);
                w.Write(0);                     // annotations
                w.Write(1);                     // passes
                w.Write("P0");
                w.Write(0);                     // annotations
                w.Write(-1);                    // no vertex shader
                w.Write(0);                     // pixel shader
                w.Write(false);                 // no blend state
                w.Write(false);                 // no depth-stencil state
                w.Write(false);                 // no rasterizer state
            }
            w.Flush();
            byte[] bodyBytes = body.ToArray();

            // MonoGame caches effects by this key, so it must differ between effects: a hash
            // (FNV-1a) of everything after the header.
            uint key = 2166136261;
            foreach (byte b in bodyBytes)
                key = (key ^ b) * 16777619;

            var file = new MemoryStream();
            var f = new BinaryWriter(file);
            f.Write(Encoding.ASCII.GetBytes("MGFX"));
            f.Write((byte)10);                  // version
            f.Write((byte)0);                   // profile: OpenGL
            f.Write((int)key);
            f.Write(bodyBytes);
            f.Write(Encoding.ASCII.GetBytes("MGFX"));
            f.Flush();
            return file.ToArray();
        }

        /// <summary>
        /// An uncompressed XNB file for DesktopGL holding the effect for MonoGame's EffectReader.
        /// </summary>
        static byte[] WriteXnb(byte[] effect)
        {
            var content = new MemoryStream();
            var w = new BinaryWriter(content);
            w.Write7BitEncodedInt(1);           // type readers
            w.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
            w.Write(0);                         // reader version
            w.Write7BitEncodedInt(0);           // shared resources
            w.Write7BitEncodedInt(1);           // the asset, read by reader 1
            w.Write(effect.Length);
            w.Write(effect);
            w.Flush();

            var file = new MemoryStream();
            var f = new BinaryWriter(file);
            f.Write(Encoding.ASCII.GetBytes("XNBl"));
            f.Write((byte)5);                   // XNA Game Studio 4.0 format
            f.Write((byte)0);                   // flags: Reach, uncompressed
            f.Write(10 + (int)content.Length);  // whole file size
            f.Write(content.ToArray());
            f.Flush();
            return file.ToArray();
        }
    }
}
