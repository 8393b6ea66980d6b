/*
 * Keeps a window of four achievement entries active while the list scrolls, hiding the entry that
 * leaves and showing the one that enters for every 260 units of scroll. GetScrollChilds must run
 * before the first Update. It collects each child's first child and hides every entry past index
 * 3. Update offsets the y position by 393 and, within the scrollable range, moves the window
 * forward or back when a threshold is crossed.
 */
using UnityEngine;

public class ScrollAchievementsController : MonoBehaviour {

    GameObject[] _childs;

    float _nextUnload;
    float _previousUnload;

    int _step;
    int _counter;

    float _position;

    void Start()
    {
        _counter = 0;
        _step = 260;
        _previousUnload = 0;
        _nextUnload = _previousUnload + _step;
    }

    void Update()
    {
        _position = transform.localPosition.y - 393;
        if(_position < (_childs.Length - 3) * _step && _position > 0)
        {
            if(_position > _nextUnload)
            {
                PushArray();
            }

            if(_position < _previousUnload)
            {
                RevertArray();
            }
        }
    }

    /// <summary>
    /// Example: at position 270, which is past 260, entry 0 is hidden and entry 4 is shown, and the
    /// thresholds become 260 and 520.
    /// </summary>
    public void PushArray()
    {
        if(_counter < _childs.Length -4)
        {
            _childs[_counter].SetActive(false);
            _childs[_counter + 4].SetActive(true);
            _counter ++;
            _previousUnload = _nextUnload;
            _nextUnload += _step;
        }
    }

    public void RevertArray()
    {
        _counter --;
        _childs[_counter + 4].SetActive(false);
        _childs[_counter].SetActive(true);
        _nextUnload = _previousUnload;
        _previousUnload -= _step;
    }

    public void GetScrollChilds()
    {
        if(_childs == null)
        {
            _childs = new GameObject[transform.childCount];

            for(int i = 0; i < transform.childCount; i++)
            {
                _childs[i] = transform.GetChild(i).transform.GetChild(0).gameObject;
                if(i > 3)
                {
                    _childs[i].SetActive(false);
                }
            }
        }
    }
}
