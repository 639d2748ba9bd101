/*
 * Import cell that, while empty and its linked exporter can export, takes a falling gem, hands it
 * to the exporter and raises StartImportEvent.
 */
using UnityEngine;
using System;

namespace Mitosis.MatchThreeGame
{
public class ImportElement : CellElement
{
	public event Action<GemElement> StartImportEvent;

	public ExportElement Exporter;

	public bool CanImport
	{
		get { return Gem == null ? Exporter.CanExport : false; }
	}

	public ImportElement(BoardState state, int row, int col) : base(state, row, col)
	{

	}

	public void Import(GemElement gem)
	{
		Exporter.Export(gem);

		if (StartImportEvent != null)
			StartImportEvent(gem);
	}
}
}
