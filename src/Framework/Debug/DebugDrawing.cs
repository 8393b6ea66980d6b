/*
 * Draws debug outlines with UnityEngine.Debug.DrawLine: a rectangle placed in 3D by an optional
 * rotation and offset, and the twelve edges of an axis-aligned box. Both methods keep no state and
 * only emit lines.
 */
using UnityEngine;

namespace Framework.Debug
{
    public static class DebugDrawing
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="color"></param>
        /// <param name="vOff"></param>
        /// <param name="qRot"></param>
        public static void DrawRect(Rect rect, Color color, Vector3 vOff = new Vector3(), Quaternion qRot = new Quaternion())
        {
            // A default Quaternion parameter can only be the all-zero struct, not
            // Quaternion.identity, so all four components being zero is read as no rotation given.
            if (qRot.x == 0f && qRot.y == 0f && qRot.z == 0f && qRot.w == 0f)
            {
                qRot = Quaternion.identity;
            }
            // Corners are built in the XY plane at z = 0, rotated about the origin and then
            // shifted by vOff; e.g. rect (0,0,2,1) with vOff (5,0,0) and no rotation gives corners
            // (5,0,0), (7,0,0), (5,1,0) and (7,1,0).
            Vector3 leftBottom = vOff + qRot*new Vector3(rect.position.x, rect.position.y);
            Vector3 leftTop = vOff + qRot*new Vector3(rect.position.x, rect.position.y + rect.height);
            Vector3 rightBottom = vOff + qRot*new Vector3(rect.position.x + rect.width, rect.position.y);
            Vector3 rightTop = vOff + qRot*new Vector3(rect.position.x + rect.width, rect.position.y + rect.height);
            // Four lines close the outline: bottom, right, top, then left.
            UnityEngine.Debug.DrawLine(leftBottom, rightBottom, color);
            UnityEngine.Debug.DrawLine(rightBottom, rightTop, color);
            UnityEngine.Debug.DrawLine(leftTop, rightTop, color);
            UnityEngine.Debug.DrawLine(leftBottom, leftTop, color);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="color"></param>
        public static void DrawBoundingBox(Bounds bounds, Color color)
        {
            Vector3 vCenter = bounds.center;
            Vector3 vExtents = bounds.extents;

            // Each corner is the center plus or minus an extent on each axis, with front meaning
            // smaller z; e.g. center (0,0,0) and extents (1,2,3) give leftTopFront (-1,2,-3) and
            // rightBottomBack (1,-2,3).
            Vector3 leftTopFront = new Vector3(vCenter.x - vExtents.x, vCenter.y + vExtents.y, vCenter.z - vExtents.z);
            Vector3 rightTopFront = new Vector3(vCenter.x + vExtents.x, vCenter.y + vExtents.y, vCenter.z - vExtents.z);
            Vector3 leftBottomFront = new Vector3(vCenter.x - vExtents.x, vCenter.y - vExtents.y, vCenter.z - vExtents.z);
            Vector3 rightBottomFront = new Vector3(vCenter.x + vExtents.x, vCenter.y - vExtents.y, vCenter.z - vExtents.z);

            Vector3 leftTopBack = new Vector3(vCenter.x - vExtents.x, vCenter.y + vExtents.y, vCenter.z + vExtents.z);
            Vector3 rightTopBack = new Vector3(vCenter.x + vExtents.x, vCenter.y + vExtents.y, vCenter.z + vExtents.z);
            Vector3 leftBottomBack = new Vector3(vCenter.x - vExtents.x, vCenter.y - vExtents.y, vCenter.z + vExtents.z);
            Vector3 rightBottomBack = new Vector3(vCenter.x + vExtents.x, vCenter.y - vExtents.y, vCenter.z + vExtents.z);

            // 前面四边
            UnityEngine.Debug.DrawLine(leftTopFront, rightTopFront, color);
            UnityEngine.Debug.DrawLine(rightTopFront, rightBottomFront, color);
            UnityEngine.Debug.DrawLine(rightBottomFront, leftBottomFront, color);
            UnityEngine.Debug.DrawLine(leftBottomFront, leftTopFront, color);
            // 后面四边
            UnityEngine.Debug.DrawLine(leftTopBack, rightTopBack, color);
            UnityEngine.Debug.DrawLine(rightTopBack, rightBottomBack, color);
            UnityEngine.Debug.DrawLine(rightBottomBack, leftBottomBack, color);
            UnityEngine.Debug.DrawLine(leftBottomBack, leftTopBack, color);
            // 连接两个面
            UnityEngine.Debug.DrawLine(leftTopFront, leftTopBack, color);
            UnityEngine.Debug.DrawLine(rightTopFront, rightTopBack, color);
            UnityEngine.Debug.DrawLine(rightBottomFront, rightBottomBack, color);
            UnityEngine.Debug.DrawLine(leftBottomFront, leftBottomBack, color);
        }
    }
}
