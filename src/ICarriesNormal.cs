/*
 * Lets an object store a 2D normal vector and report it back.
 */
using UnityEngine;

public interface ICarriesNormal
{
    public void ChangeNormal(Vector2 newNormal);
    public Vector2 GetNormal();
}
