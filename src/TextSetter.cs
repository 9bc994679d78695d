/*
 * An EngineBehaviour subclass with no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextSetter : EngineBehaviour
{
}
