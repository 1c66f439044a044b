// Stand-in for the third-party AspectRatioController script: nothing in the game calls it, so it
// does nothing. Not the original code.
using UnityEngine;

public class AspectRatioController : MonoBehaviour
{
}
