/*
 * Derives from Briralix.Polygon2d.AssetImage and adds no members of its own.
 */
using Briralix;
using UnityEngine;

public class AssetImage : Briralix.Polygon2d.AssetImage
{
}
