-- rpt_SCEquipWarrByCopies is not used by this code.
GO
