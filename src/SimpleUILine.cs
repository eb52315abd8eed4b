/*
 * Draws a polyline from one Image per segment: SetPoints destroys the old segment images and
 * instantiates one prefab copy per pair of neighboring points as siblings of this object, and Draw
 * stretches and rotates each copy between its two points.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleUILine : MonoBehaviour
{
    public Color color;
    public float width;
    public Image imagePrefab;
    private Vector2[] points;
    private Image[] images = new Image[0];

    public void SetPoints(Vector2[] _points)
    {
        if (images.Length > 0)
        {
            for (int i = 0; i < images.Length; i++)
            {
                Destroy(images[i].gameObject);
            }
        }

        points = _points;
        // N points give N - 1 segments; one point gives none, and an empty array makes the size
        // negative and throws.
        images = new Image[points.Length - 1];

        for (int i = 0; i < images.Length; i++)
        {
            images[i] = Instantiate(imagePrefab, transform.parent);
            images[i].color = color;
        }

        Draw();
    }

    private void Draw()
    {
        if (images.Length > 0)
        {
            for (int i = 1; i < points.Length; i++)
            {
                var origin = points[i - 1];
                var destination = points[i];

                var dir = destination - origin;

                images[i - 1].rectTransform.sizeDelta = new Vector2(dir.magnitude, width);
                images[i - 1].rectTransform.pivot = new Vector2(0f, 0.5f);
                // For a segment from (0,0) to (3,4) the image is 5 units long and rotated about
                // 53.13 degrees around its left-middle pivot, which sits on the start point.
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                images[i - 1].rectTransform.rotation = Quaternion.Euler(0, 0, angle);
                images[i - 1].rectTransform.anchoredPosition = new Vector3(origin.x, origin.y, 0);
            }
        }
    }
}
