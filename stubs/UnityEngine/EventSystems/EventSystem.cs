// Stands in for UnityEngine.EventSystems.EventSystem and UIBehaviour: no pointer is ever over a UI object.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		protected override void OnEnable()
		{
			base.OnEnable();
			current = this;
		}

		protected override void OnDisable()
		{
			// Unity's EventSystem falls back to another enabled EventSystem when the current one
			// is disabled; this stub leaves current null.
			if (current == this)
			{
				current = null;
			}
			base.OnDisable();
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}
	}
}
