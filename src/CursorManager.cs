/*
 * Holds a single shared CursorManager, created on first use, with a field of CursorType, which
 * names three cursor kinds: Default, Aim and Reticle.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
public class CursorManager
{
    private static readonly CursorManager instance = new CursorManager ();

    protected CursorType mCursor;

    static CursorManager ()
    {
    }

    private CursorManager ()
    {
    }

    public static CursorManager Instance
    {
        get
        {
            return instance;
        }
    }

    public enum CursorType : int
    {
        Default,
        Aim,
        Reticle
    }
}

}
