/*
 * Declares an empty canvas controller subclass with no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using Sfs2X.Core;

public class TestMatchmaking : CanvasController {
}
