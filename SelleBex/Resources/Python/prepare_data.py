"""Turns the five CSVs imported for one company into manufacture_command_ex.csv.

Usage: prepare_data.py <company folder>

Reads manufacture_command.csv, material.csv, slozitost.csv, stock_load.csv and stock_price.csv
from the folder and writes one row per manufacture command that has a start and an end date, in
start date order, with the features the classifiers learn from and the label cost_sin_2_6.
Dates are Unix seconds. On a missing or unreadable input it writes why to stderr and exits 1.
"""
import bisect
import csv
import datetime
import os
import sys

COLUMNS = ["index", "command_price", "start_month", "nrow_TAC", "sum_TAC", "material_sum", "material_nrow",
           "parent_pieces_order_count", "parent_pieces_order_mean", "parent_pieces_order_max",
           "parent_pieces_order_min", "parent_depth", "parent_count", "end_stock_price", "actual_cost",
           "ongoing_same_pieces", "ongoing_same_command", "ongoing_all_command", "ongoing_all_pieces",
           "cost_sin_2_6", "start_date"]
DAY = 24 * 60 * 60


def read_csv(folder, name, columns):
    """Rows of a CSV as dicts; an empty value stands for NULL and becomes None."""
    path = os.path.join(folder, name)
    with open(path, newline="", encoding="utf-8") as f:
        reader = csv.DictReader(f)
        missing = [c for c in columns if c not in (reader.fieldnames or [])]
        if missing:
            raise ValueError(f"{name} lacks the columns {', '.join(missing)}")
        return [{k: (v if v != "" else None) for k, v in row.items()} for row in reader]


def number(value, name):
    if value is None:
        return None
    try:
        return float(value)
    except ValueError:
        raise ValueError(f"{name}: '{value}' is not a number")


def fmt(value):
    return value if isinstance(value, str) else format(float(value), ".12g")


class Stock:
    """The stock of each product over time: the running sum of its signed movements."""

    def __init__(self, rows):
        moves = {}
        for row in rows:
            date = number(row["date"], "stock_load.csv date")
            if date is not None:
                moves.setdefault(row["id"], []).append((date, number(row["sign_amount"], "sign_amount") or 0.0))
        self._dates, self._sums = {}, {}
        for product, items in moves.items():
            items.sort(key=lambda item: item[0])
            total, sums = 0.0, []
            for _, amount in items:
                total += amount
                sums.append(total)
            self._dates[product] = [date for date, _ in items]
            self._sums[product] = sums

    def at(self, product, time, inclusive=True):
        """Stock of product from its movements dated at (when inclusive) or before time."""
        dates = self._dates.get(product)
        if not dates:
            return 0.0
        position = (bisect.bisect_right if inclusive else bisect.bisect_left)(dates, time)
        return self._sums[product][position - 1] if position else 0.0


def parent_depth(product, parents, seen=()):
    """Levels above product along its longest chain of parents; a cycle ends the chain."""
    above = [p for p in parents.get(product, ()) if p not in seen and p != product]
    return max((1 + parent_depth(p, parents, seen + (product,)) for p in above), default=0)


def prepare(folder):
    commands = read_csv(folder, "manufacture_command.csv", ["product_id", "amount", "start_date", "end_date"])
    material = read_csv(folder, "material.csv", ["id", "id_down", "amount"])
    slozitost = read_csv(folder, "slozitost.csv", ["id", "TAC"])
    stock = Stock(read_csv(folder, "stock_load.csv", ["id", "sign_amount", "date"]))
    prices = read_csv(folder, "stock_price.csv", ["id", "manufacture_cost"])

    costs = {}
    for row in prices:
        cost = number(row["manufacture_cost"], "manufacture_cost")
        if cost is not None:
            costs.setdefault(row["id"], []).append(cost)
    unit_cost = {product: sum(values) / len(values) for product, values in costs.items()}

    parents = {}
    for row in material:
        parents.setdefault(row["id_down"], set()).add(row["id"])

    for c in commands:
        c["start"] = number(c["start_date"], "start_date")
        c["end"] = number(c["end_date"], "end_date")
        c["pieces"] = number(c["amount"], "amount") or 0.0

    def running(t, exclude):
        return [c for c in commands if c is not exclude and c["start"] is not None and c["start"] <= t
                and (c["end"] is None or c["end"] > t)]

    done = sorted((c for c in commands if c["start"] is not None and c["end"] is not None),
                  key=lambda c: c["start"])
    out = []
    for index, c in enumerate(done):
        p, t = c["product_id"], c["start"]
        u = unit_cost.get(p, 0.0)
        tacs = [number(r["TAC"], "TAC") or 0.0 for r in slozitost if r["id"] == p]
        parts = [number(r["amount"], "material amount") or 0.0 for r in material if r["id"] == p]
        ongoing = running(t, c)
        same = [o for o in ongoing if o["product_id"] == p]
        parent_pieces = [o["pieces"] for o in ongoing if o["product_id"] in parents.get(p, ())]
        later_stock = sum(stock.at(p, c["end"] + 30 * k * DAY) for k in range(2, 7))
        out.append([
            index, c["pieces"] * u, datetime.datetime.fromtimestamp(t, datetime.timezone.utc).month,
            len(tacs), sum(tacs), sum(parts), len(parts),
            len(parent_pieces), sum(parent_pieces) / len(parent_pieces) if parent_pieces else 0,
            max(parent_pieces, default=0), min(parent_pieces, default=0),
            parent_depth(p, parents), len(parents.get(p, ())), u, u * stock.at(p, t, inclusive=False),
            sum(o["pieces"] for o in same), len(same), len(ongoing), sum(o["pieces"] for o in ongoing),
            u * later_stock, c["start_date"],
        ])

    with open(os.path.join(folder, "manufacture_command_ex.csv"), "w", newline="", encoding="utf-8") as f:
        writer = csv.writer(f)
        writer.writerow(COLUMNS)
        writer.writerows([fmt(v) for v in row] for row in out)
    return len(out)


def main(argv):
    if len(argv) != 2:
        print("usage: prepare_data.py <company folder>", file=sys.stderr)
        return 2
    try:
        count = prepare(argv[1])
    except (OSError, ValueError, KeyError, csv.Error) as e:
        print(f"prepare_data.py: {e}", file=sys.stderr)
        return 1
    print(f"manufacture_command_ex.csv written with {count} commands.")
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv))
