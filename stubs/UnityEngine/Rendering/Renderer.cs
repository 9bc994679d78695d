// Stands in for Unity's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteMask, Mesh): they hold their materials and property block.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_Materials = new Material[1];
		private bool m_Instanced;
		private MaterialPropertyBlock m_PropertyBlock;

		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials[0]; }
			set { m_Materials[0] = value; }
		}

		// As in Unity, reading material gives this renderer its own copies of the shared materials.
		public Material material
		{
			get
			{
				InstantiateMaterials();
				return m_Materials[0];
			}
			set { m_Materials[0] = value; }
		}

		public Material[] materials
		{
			get
			{
				InstantiateMaterials();
				return (Material[])m_Materials.Clone();
			}
		}

		private void InstantiateMaterials()
		{
			// Instancing happens once per renderer here, so a material set through sharedMaterial
			// afterwards comes back from material uncopied; Unity would copy it again.
			if (m_Instanced)
			{
				return;
			}
			for (int i = 0; i < m_Materials.Length; i++)
			{
				m_Materials[i] = m_Materials[i] != null ? new Material(m_Materials[i]) : new Material(Shader.Find("Standard"));
			}
			m_Instanced = true;
		}

		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.CopyFrom(m_PropertyBlock ?? new MaterialPropertyBlock());
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_PropertyBlock = new MaterialPropertyBlock();
			m_PropertyBlock.CopyFrom(properties);
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class SpriteMask : Renderer
	{
	}

	public sealed class Mesh : Object
	{
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}

	public sealed class SortingGroup : Behaviour
	{
		public int sortingLayerID { get; set; }
	}
}
