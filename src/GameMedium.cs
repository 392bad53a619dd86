using Mirror;
using UnityEngine;

/// <summary>
/// A cartridge, disc or tape: the game at the synced path. The game record is loaded from the
/// library once the path is known (GamesManager), and the game's name is rendered on the medium's
/// label with the medium's label text renderer.
/// </summary>
public class GameMedium : NetworkBehaviour
{
    [SyncVar]
    public string path;

    /// <summary>
    /// Blank (empty path and media) until the record for path is loaded.
    /// </summary>
    [System.NonSerialized]
    public Game game = new Game();

    /// <summary>
    /// The renderer that shows the game's label; a medium without one shows no game label.
    /// </summary>
    [SerializeField]
    private Renderer labelRenderer;

    private string loadedPath;
    private bool labelPending;
    private bool labelDelayed;
    /// <summary>
    /// Delayed labels are rendered one per frame across all media.
    /// </summary>
    private static int lastDelayedLabelFrame = -1;

    // Settings.LabelTextureQuality is 0, 1 or 2: 256, 512 or 1024.
    private int LabelResolution => 256 << Settings.LabelTextureQuality;

    private void Update()
    {
        if (!string.IsNullOrEmpty(path) && path != loadedPath && GamesManager.IsReady)
        {
            LoadGame(path);
            labelDelayed = false;
        }

        if (labelPending && (!labelDelayed || lastDelayedLabelFrame != Time.frameCount))
        {
            if (labelDelayed)
            {
                lastDelayedLabelFrame = Time.frameCount;
            }
            RenderLabel();
        }
    }

    private void LoadGame(string gamePath)
    {
        loadedPath = gamePath;
        game = GamesManager.LoadGame(gamePath);
        labelPending = true;
    }

    /// <summary>
    /// Makes this (inventory preview) medium show the game at gamePath. With delayLabel the label
    /// is rendered over the next frames, otherwise at once.
    /// </summary>
    public void SetupInventoryGame(string gamePath, bool delayLabel)
    {
        path = gamePath;
        LoadGame(gamePath);
        labelDelayed = delayLabel;
        if (!delayLabel)
        {
            RenderLabel();
        }
    }

    /// <summary>
    /// Puts the loading label back and drops a label not rendered yet.
    /// </summary>
    public void ResetLabel()
    {
        labelPending = false;
        if (labelRenderer != null && !GameManager.isHeadless)
        {
            LabelData.UpdateRenderer("loading", labelRenderer, LabelResolution);
        }
    }

    /// <summary>
    /// Renders the game's label now if it is not shown yet.
    /// </summary>
    public void RefreshLabel()
    {
        RenderLabel();
    }

    private void RenderLabel()
    {
        labelPending = false;
        if (labelRenderer == null || GameManager.isHeadless || string.IsNullOrEmpty(game.name))
        {
            return;
        }

        int resolution = LabelResolution;
        // The ": " keeps generated text labels from being pruned, as the medium and system
        // labels are.
        string id = "game: " + game.path;
        if (LabelData.CheckLabel(id, labelRenderer, resolution))
        {
            return;
        }

        LabelTextRenderer textRenderer = MediumDatabase.FindMedium(game.media)?.LabelTextRenderer;
        RenderTexture text = textRenderer != null
            ? LabelTextRendererManager.RenderText(game.name, resolution, textRenderer)
            : LabelTextRendererManager.RenderText(game.name, resolution, LabelTextRenderer.LabelType.GenericCart);
        RenderTexture label = LabelData.Blit(text, resolution);
        RenderTexture.ReleaseTemporary(text);
        LabelData.AddLabel(id, label, labelRenderer);
    }
}
