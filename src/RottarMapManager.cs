/*
 * Builds, spins and drops the rings the player jumps through, and pools them for reuse. Create
 * uses the ring index and a random roll to decide how many shuffled segments become solid blocks
 * on layer 21 and whether the ring rotates; the other segments become pass-through on layer 20.
 * Fall drops every segment 5 units and, once finished, emits the ring on onComplate so the core
 * can return it to the pool. Reset puts the segments back before the ring is reused.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UniRx.Toolkit;

public class RottarMapBase : MonoBehaviour
{
    public GameObject[] mapList;

    public Material blockMaterial;
    public Material throwMaterial;

    /// <summary>
    /// When true, every segment becomes pass-through whatever count is.
    /// </summary>
    public bool nonCreate = false;

    public bool isRot = false;
    public float rotSpeed = 1f;

    public float fallTime = 0.25f;

    /// <summary>
    /// Emits this ring once per Fall, after all segments have finished dropping.
    /// </summary>
    public Subject<RottarMapBase> onComplate = new Subject<RottarMapBase>();

    void Awake()
    {
        // Gives a freshly instantiated ring a default index-0 layout before the core calls Create
        // with the real index.
        Create(0);
    }

    void Start()
    {
        // Spins the ring about Y while isRot is set, at rotSpeed degrees per second (±30).
        MainThreadDispatcher.UpdateAsObservable().Where(x => isRot == true).Subscribe(x =>
        {
            this.transform.AddLocalEulerAnglesY(rotSpeed * Time.deltaTime);

        }).AddTo(gameObject);
    }

    /// <summary>
    /// count is the number of solid segments and stays at 1 unless a band changes it. Below index
    /// 7, a rnd above 50 (49 of the 100 values from 0 to 99) gives -1, which leaves no segment
    /// solid. For example, at cc 15 a rnd of 65 gives 3 solid segments, 45 gives 2 and 30 keeps 1.
    /// </summary>
    public void Create(int cc)
    {
        this.gameObject.name = "map_" + cc;
        var ls = mapList.Shuffle();
        var count = 1;
        var rnd = UnityEngine.Random.Range(0, 100);
        isRot = false;

        if (cc < 7)
        {
            if (rnd > 50)
            {
                count = -1;
            }
        }
        else if (cc < 8)
        {
            // Ring 7 always rotates and keeps one solid segment.
            isRot = true;
        }
        else if (cc < 11)
        {
            if (rnd > 50)
            {
                count = 2;
            }
        }
        else if (cc < 20)
        {
            if (rnd > 60)
            {
                count = 3;
            }
            else if (rnd > 40)
            {
                count = 2;
            }
        }
        else if (cc < 25)
        {
            if (rnd > 80)
            {
                count = 3;
            }
            else if (rnd > 60)
            {
                count = 2;
                isRot = true;
            }
            else if (rnd > 20)
            {
                isRot = true;
            }
        }
        else if (cc < 30)
        {
            if (rnd > 80)
            {
                count = 3;
            }
            else if (rnd > 60)
            {
                count = 2;
            }
            else if (rnd > 40)
            {
                isRot = true;
            }
        }
        else if (cc < 35)
        {
            if (rnd > 80)
            {
                count = 4;
            }
            else if (rnd > 60)
            {
                count = 3;
            }
            else if (rnd > 40)
            {
                count = 2;
                isRot = true;
            }
        }
        else if (cc < 40)
        {
            if (rnd > 80)
            {
                count = 5;
            }
            else if (rnd > 60)
            {
                count = 4;
            }
            else if (rnd > 40)
            {
                count = 3;
            }
        }
        else if (cc < 45)
        {
            if (rnd > 80)
            {
                count = 5;
            }
            else if (rnd > 60)
            {
                count = 5;
            }
            else if (rnd > 40)
            {
                count = 3;
                isRot = true;
            }
        }
        else
        {
            if (rnd > 80)
            {
                count = 6;
            }
            else if (rnd > 60)
            {
                count = 5;
            }
            else if (rnd > 40)
            {
                count = 4;
                isRot = true;
            }
            else if (rnd > 30)
            {
                count = 3;
                isRot = true;
            }
            else if (rnd > 20)
            {
                count = 2;
                isRot = true;
            }
        }
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            rotSpeed = 30f;
        }
        else
        {
            rotSpeed = -30f;
        }

        // The first count entries of the shuffled order become solid, so which segments block
        // changes from ring to ring.
        for (int i = 0; i < ls.Length; i++)
        {
            if (nonCreate == false && count > i)
            {
                ls[i].layer = 21;
                ls[i].GetComponent<Renderer>().material = blockMaterial;
            }
            else
            {
                ls[i].layer = 20;
                ls[i].GetComponent<Renderer>().material = throwMaterial;
            }
        }
    }

    public void Fall()
    {
        var seq = DOTween.Sequence();

        for (int i = 0; i < mapList.Length; i++)
        {
            // Switches every segment to the pass-through layer before it drops.
            mapList[i].layer = 20;
            // Join runs all the drops in parallel, so the sequence completes after a single
            // fallTime.
            seq.Join(mapList[i].transform.DOMoveY(mapList[i].transform.position.y - 5f, fallTime));
        }

        seq.OnComplete(() =>
        {
            Debug.Log("終了");
            onComplate.OnNext(this);
        });

        seq.Play();
    }

    /// <summary>
    /// Undoes Fall by reactivating the segments and setting their local Y back to 0. Layers and
    /// materials are left for the next Create.
    /// </summary>
    public void Reset()
    {
        isRot = false;
        for (int i = 0; i < mapList.Length; i++)
        {
            mapList[i].SetActive(true);
            mapList[i].transform.SetLocalPositionY(0f);
        }
    }
}

public class RottarMapPool : ObjectPool<RottarMapBase>
{
    public GameObject mapObject;

    protected override RottarMapBase CreateInstance()
    {
        // mapObject must be assigned before the first rent or preload, as the core does right
        // after constructing the pool.
        return GameObject.Instantiate(mapObject).GetComponent<RottarMapBase>();
    }
}
