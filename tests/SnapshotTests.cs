/*
 * Checks that a SceneSnapshot puts back what StoreSnapshot captured: transform positions, whether
 * objects are active, and the photo filter's enabled flag and density. An object parented into the
 * town after the store is switched off by Load.
 */
using DG.OBSARIX.Data;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class SnapshotTests : GameTest
    {
        [Fact]
        public void LoadPutsBackWhatStoreSnapshotCapturedAndSwitchesOffTheRest()
        {
            Transform town = GameObject.FindWithTag("Town").transform;
            // Index 1 skips the town's own transform, which GetComponentsInChildren returns first.
            Transform house = town.GetComponentsInChildren<Transform>()[1];
            house.position = new Vector3(1, 2, 3);
            Game.male.transform.position = new Vector3(5, 6, 0);
            Game.female.gameObject.SetActive(false);
            Game.photoFilter.enabled = true;
            Game.photoFilter.Density = 0.7f;
            var snapshot = new SceneSnapshot();
            SceneSnapshot.StoreSnapshot(snapshot);

            Game.male.transform.position = house.position = new Vector3(0, 0, 0);
            Game.female.gameObject.SetActive(true);
            Game.photoFilter.enabled = false;
            var added = new GameObject("Added");
            added.transform.SetParent(town);
            snapshot.Load();

            Assert.Equal(new Vector3(5, 6, 0), Game.male.transform.position);
            Assert.Equal(new Vector3(1, 2, 3), house.position);
            Assert.False(Game.female.gameObject.activeSelf);
            Assert.True(Game.photoFilter.enabled);
            Assert.Equal(0.7f, Game.photoFilter.Density);
            Assert.False(added.activeSelf);
        }
    }
}
