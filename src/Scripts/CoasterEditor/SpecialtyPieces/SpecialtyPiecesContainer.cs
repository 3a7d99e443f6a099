/*
 * Keeps the editor's list of SpecialtyPiece instances and applies operations to each of them.
 * Pieces enter one at a time through AddPiece, or in bulk from saved data through
 * InitializeWithPiecesArray, which first disposes and clears the current list. UpdateIndexes
 * shifts stored start indexes by a given offset. The control node and selection node methods
 * forward to every piece in list order.
 */
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Responsible for holding all pieces used in the editor.
/// </summary>
public class SpecialtyPiecesContainer : MonoBehaviour
{
    protected List<SpecialtyPiece> pieces = new List<SpecialtyPiece>(10);
    public System.Collections.Generic.List<SpecialtyPiece> Pieces
    {
        get
        {
            return pieces;
        }
    }

    /// <summary>
    /// Resource folder prefix that SpecialtyPiecesPoints.Load prepends to a piece's file name. It
    /// is a mutable static, so changing it affects every later load.
    /// </summary>
    public static string PiecesPath = @"Coaster/SpecialtyPieces/";

    public SpecialtyPiece AddPiece(CoasterSpecialInsertData specialtyPiece)
    {
        SpecialtyPiece newPiece = new SpecialtyPiece();
        // If the points load fails, the new piece is disposed and null is returned instead of
        // adding it.
        if (newPiece.LoadPointsFromFile(specialtyPiece))
        {
            pieces.Add(newPiece);
            return newPiece;
        }
        newPiece.Dispose();
        return null;
    }

    public void InitializeWithPiecesArray(SpecialtyPiece.SpecialtyPieceData[] piecesArray, CoasterTypeEnum coasterType)
    {
        // A null array leaves the current pieces untouched, while an empty array disposes and
        // clears them.
        if (piecesArray == null)
        {
            return;
        }

        RemoveAll();
        for (int i = 0, iCount = piecesArray.Length; i < iCount; i++)
        {
            var piece = piecesArray[i];
            SpecialtyPiece newPiece = new SpecialtyPiece(piece);

            // Saved data without an identification name gets one guessed from its file name and
            // coaster type, because later lookups in CardDatabase go by that name.
            if (string.IsNullOrEmpty(piece.identificationName))
            {
                newPiece.SetSpecialtyPieceDataIdentificationName(CardDatabase.BestGuessSpecialtyPieceId(piece.filename, coasterType));
            }

            // Unlike AddPiece, this ignores the load result, so a piece whose points resource is
            // missing is still added.
            newPiece.LoadPointsFromFile();
            pieces.Add(newPiece);
        }
    }

    public bool RemovePiece(SpecialtyPiece piece)
    {
        // The piece is disposed even if it is not in the list. The return value only reports
        // whether it was removed.
        piece.Dispose();
        return pieces.Remove(piece);
    }

    protected void RemoveAll()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].Dispose();
        }

        pieces.Clear();
    }

    public void UpdateIndexes(int fromIndex, int offset)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            // Only pieces starting strictly after fromIndex are shifted. For example, with
            // fromIndex 5 and offset 1, starts 5 and 6 become 5 and 7.
            if (pieces[i].StartIndex > fromIndex)
            {
                pieces[i].StartIndex += offset;
            }
        }
    }

    public void DisconnectControlNodes()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            this.Pieces[i].DisconnectControlNodes();
        }
    }

    public void ReconnectControlNodes(SplineComputer computer, bool movingSpecial, bool validateDisconnection = false)
    {
        // The optional pass clears every piece's connections before any piece reconnects. Each
        // per-piece reconnect is then called without its own disconnect check.
        if (validateDisconnection)
        {
            for (int i = 0; i < pieces.Count; i++)
            {
                this.Pieces[i].DisconnectControlNodes();
            }
        }

        for (int i = 0; i < pieces.Count; i++)
        {
            this.Pieces[i].ReconnectControlNodes(computer, movingSpecial);
        }
    }

    public void CreateSelectionNodes(SplineComputer computer)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].GenerateSelectionNode(computer, this.gameObject);
        }
    }

    public void DeleteSelectionNodes()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].DestroySelectionNode();
        }
    }
}
