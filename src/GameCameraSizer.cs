/*
 * Sizes the main orthographic camera so that the visible width is TargetWidth pixels at PPU pixels
 * per unit. It recomputes on Awake, Start and every frame, and also in the editor unless
 * ExecuteInEditMode is off.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GameCameraSizer: MonoBehaviour
{
    #region Exposed to Editor

    public int PPU = 100;
    public int TargetWidth = 750;
    public bool ExecuteInEditMode = true;

    #endregion // Exposed to Editor

    #region MonoBehaviour Logic

    public void Awake()
    {
       UpdateCamera();
    }

    private void Start()
    {
        UpdateCamera();
    }

    // Update is called once per frame
    private void Update()
    {
        UpdateCamera();
    }

    #endregion // MonoBehaviour Logic

    #region Utilities

    private void UpdateCamera()
    {
        if (Application.isPlaying || ExecuteInEditMode)
        {
            // Half-height is (height/width) times the width in units, over 2; e.g. a 750x1334
            // screen gives 1.7787 * 750 / 100 / 2 ≈ 6.67.
            Camera.main.orthographicSize = (float)Screen.height / Screen.width * TargetWidth / PPU / 2;
        }
    }
    
    #endregion // Utilities
} // class GameCameraSizer
