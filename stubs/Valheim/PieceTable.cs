// Stand-in for the game's PieceTable: a build tool's list of pieces by category, and the ones currently buildable.
using System.Collections.Generic;
using UnityEngine;

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_canRemovePieces = true;
    public List<Piece.PieceCategory> m_categories = new List<Piece.PieceCategory>();
    public List<string> m_categoryLabels = new List<string>();

    private readonly List<Piece> m_availablePieces = new List<Piece>();

    /// <summary>
    /// Rebuilds the buildable list: enabled pieces the player knows (by Piece.m_name), or every
    /// enabled piece when noPlacementCost; with hideUnavailable, only pieces whose materials the
    /// player has (Player.HaveRequirements with CanBuild).
    /// </summary>
    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePieces.Clear();
        foreach (GameObject prefab in m_pieces)
        {
            Piece piece = prefab ? prefab.GetComponent<Piece>() : null;
            if (!piece || !piece.m_enabled) continue;
            if (!noPlacementCost)
            {
                if (knownRecipies == null || !knownRecipies.Contains(piece.m_name)) continue;
                if (hideUnavailable && player && !player.HaveRequirements(piece, Player.RequirementMode.CanBuild)) continue;
            }
            m_availablePieces.Add(piece);
        }
    }

    public List<Piece> GetAvailablePieces() => m_availablePieces;
}
