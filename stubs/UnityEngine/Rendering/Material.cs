// Stands in for Unity's shading assets (Shader, Material, MaterialPropertyBlock): named properties kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		// Every shader is built into the stand-in: Find hands out one per name.
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader shader;
			// Unity returns null for a shader it cannot find; here any name, even one with no
			// shader behind it, gets a shader made for it.
			if (!shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get
			{
				Texture t;
				return textures.TryGetValue("_MainTex", out t) ? t : null;
			}
			set { textures["_MainTex"] = value; }
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		public Color GetColor(string name)
		{
			Color c;
			return colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			colors.Clear();
			floats.Clear();
			foreach (var kv in other.colors)
			{
				colors[kv.Key] = kv.Value;
			}
			foreach (var kv in other.floats)
			{
				floats[kv.Key] = kv.Value;
			}
		}
	}
}
