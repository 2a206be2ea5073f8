Assets/move_RandomAbility.prefab: Landfall.TABS.SpecialAbility, BoxCollider, MeshFilter
