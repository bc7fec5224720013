// Stand-in for the game: its types with only the members that the plug-in reads or patches, and the
// lists that hold skills and foods. It is not the game: Awake and Start hold nothing, and the
// plug-in's patches give them their effect.
using System.Collections.Generic;
using UnityEngine;

public class Smelter : MonoBehaviour
{
  public string m_name;
  public int m_maxFuel;
  public int m_maxOre;
  public int m_fuelPerProduct;
  public float m_secPerProduct;

  void Awake()
  {
  }
}

public class Piece : MonoBehaviour
{
  public Requirement[] m_resources;

  public class Requirement
  {
    public ItemDrop m_resItem;
    public int m_amount;
    public bool m_upgraderResource;
  }
}

public class Recipe
{
  public Piece.Requirement[] m_resources;
}

public class ObjectDB : MonoBehaviour
{
  public List<Recipe> m_recipes = new List<Recipe>();

  void Awake()
  {
  }
}

public class ItemDrop
{
  public ItemData m_itemData = new ItemData();

  public class ItemData
  {
    public SharedData m_shared = new SharedData();

    public class SharedData
    {
      public float m_food;
      public float m_foodStamina;
      public float m_foodEitr;
      public float m_upgradeChance;
      public float m_breakChance;
    }
  }
}

public class Skills
{
  public List<Skill> m_skills = new List<Skill>();

  public void LowerAllSkills(float factor)
  {
    foreach (Skill skill in m_skills)
      skill.m_level -= skill.m_level * factor;
  }

  public class Skill
  {
    public float m_level;

    public float GetNextLevelRequirement()
    {
      return (m_level + 1f) * 10f;
    }
  }
}

public class Minimap : MonoBehaviour
{
  public float m_exploreRadius;

  void Start()
  {
  }
}

public class Player
{
  public List<Food> m_foods = new List<Food>();

  public List<Food> GetFoods()
  {
    return m_foods;
  }

  public float GetTotalFoodValue()
  {
    float total = 0f;
    foreach (Food food in m_foods)
      total += food.m_health + food.m_stamina + food.m_eitr;
    return total;
  }

  public class Food
  {
    public ItemDrop.ItemData m_item;
    public float m_health;
    public float m_stamina;
    public float m_eitr;
  }
}
