using UnityEngine;

/// <summary>
/// An object with a generated label (GenericMedia, GenericSystem): LabelTextRendererManager queues
/// it and calls LoadLabel when its turn comes.
/// </summary>
public interface ILabelRenderer
{
    Renderer LabelRenderer { get; }

    void LoadLabel();
}
