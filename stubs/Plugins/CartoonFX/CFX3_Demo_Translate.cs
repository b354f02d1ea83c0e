// Replacement for the Cartoon FX pack's demo translate script: a behaviour that src only switches off.
using UnityEngine;

public class CFX3_Demo_Translate : MonoBehaviour
{
}
