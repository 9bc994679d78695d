/*
 * Builds a tinted duplicate of its own GameObject and keeps it posed like the original. Start
 * clones the object, strips most of the copy's behaviours, and offsets and scales the copy. It
 * then gives all of the copy's renderers one shared PaperShader material: white for index 0 and
 * gray otherwise. LateUpdate and OnEnable copy the original Animator's layer-0 state onto the
 * copy's frozen Animator.
 */
using System;
using UnityEngine;

public class PaperModel : EngineBehaviour
{
  private GameObject ModelCopy;
  private Animator ParentAnimator;
  private Animator SelfAnimator;
  private int shadowIndex;

  public void SetIndex(int i)
  {
    this.shadowIndex = i;
  }

  private void Start()
  {
    this.ModelCopy = EngineBehaviour.InstantiatePrefab(this.gameObject, this.gameObject, false);
    this.ModelCopy.transform.SetAsFirstSibling();
    // Components whose exact type is Animator are kept out of this list, so the copy keeps its
    // Animator for UpdateAnimation.
    Behaviour[] components = System.Array.FindAll<Behaviour>(this.ModelCopy.GetComponents<Behaviour>(), (Predicate<Behaviour>) (com =>
    {
      return !((object) com).GetType().Equals(typeof (Transform)) && !((object) com).GetType().Equals(typeof (Animator)) && (!((object) com).GetType().Equals(typeof (Mesh)) && !((object) com).GetType().Equals(typeof (Renderer)));
    }));
    for (int index = 0; index < components.Length; ++index)
    {
      // With Outline 3, the index-0 original keeps the copied PaperModel and gives it index 1, so
      // that copy later builds a gray layer of its own. In that layer's copy the index is 1 here,
      // so its PaperModel is destroyed and the chain stops. In every other case the copied
      // PaperModel is destroyed, so the copy does not clone itself again.
      if (AppClient.AppOptions.Outline == 3 && this.shadowIndex == 0 && (UnityEngine.Object) (components[index] as PaperModel) != (UnityEngine.Object) null)
      {
        PaperModel paperModel = components[index] as PaperModel;
        paperModel.SetIndex(1);
      }
      else
        UnityEngine.Object.DestroyImmediate((UnityEngine.Object) components[index]);
    }
    this.ParentAnimator = this.gameObject.GetComponent<Animator>();
    this.SelfAnimator = this.ModelCopy.GetComponent<Animator>();
    if (this.shadowIndex == 0)
    {
      this.ModelCopy.transform.localPosition = new Vector3(0.0f, -0.023f, -0.03f);
      this.ModelCopy.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
      Renderer[] componentsInChildren = this.ModelCopy.GetComponentsInChildren<Renderer>();
      Shader loadAsset = ResourceManager.LoadAsset<Shader>("PaperShader");
      // At least one Renderer is needed in the copy. The material starts as a clone of the first
      // renderer's shared material, and all renderers then share it.
      Material material = new Material(componentsInChildren[0].sharedMaterial);
      material.shader = loadAsset;
      material.color = Color.white;
      for (int index = 0; index < componentsInChildren.Length; ++index)
        componentsInChildren[index].sharedMaterial = material;
    }
    else
    {
      this.ModelCopy.transform.localPosition = new Vector3(0.01f, 0.0f, -0.01f);
      this.ModelCopy.transform.localScale = new Vector3(1.01f, 1.01f, 1f);
      Renderer[] componentsInChildren = this.ModelCopy.GetComponentsInChildren<Renderer>();
      Shader loadAsset = ResourceManager.LoadAsset<Shader>("PaperShader");
      Material material = new Material(componentsInChildren[0].sharedMaterial);
      material.shader = loadAsset;
      material.color = Color.gray;
      for (int index = 0; index < componentsInChildren.Length; ++index)
        componentsInChildren[index].sharedMaterial = material;
    }
  }

  private void LateUpdate()
  {
    this.UpdateAnimation();
  }

  private void OnEnable()
  {
    this.UpdateAnimation();
  }

  private void UpdateAnimation()
  {
    // Both Animators are assigned in Start, so an OnEnable that comes before Start returns here.
    if ((UnityEngine.Object) this.SelfAnimator == (UnityEngine.Object) null || (UnityEngine.Object) this.ParentAnimator == (UnityEngine.Object) null)
      return;
    AnimatorStateInfo currentAnimatorStateInfo = this.ParentAnimator.GetCurrentAnimatorStateInfo(0);
    this.SelfAnimator.Play(currentAnimatorStateInfo.shortNameHash, 0, currentAnimatorStateInfo.normalizedTime);
    // Speed zero keeps the copy from advancing on its own, so its pose changes only when this
    // method resyncs it each LateUpdate.
    this.SelfAnimator.speed = 0.0f;
  }
}
